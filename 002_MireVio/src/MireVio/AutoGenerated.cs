using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace MireVio
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum RentadexCharactersPronouns
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"HE")]
        HE = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"SHE")]
        SHE = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"THEY")]
        THEY = 2,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum RentadexCharactersCreateCharacterBodyPronouns
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"HE")]
        HE = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"SHE")]
        SHE = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"THEY")]
        THEY = 2,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum RentadexCharactersCreateCharacterResponsePronouns
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"HE")]
        HE = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"SHE")]
        SHE = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"THEY")]
        THEY = 2,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum RentadexCharactersUpdateCharacterBodyPronouns
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"HE")]
        HE = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"SHE")]
        SHE = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"THEY")]
        THEY = 2,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum RentadexCharactersUpdateCharacterResponsePronouns
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"HE")]
        HE = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"SHE")]
        SHE = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"THEY")]
        THEY = 2,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum RentadexChatProxyBodyModel
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"gpt-3.5-turbo")]
        Gpt3_5Turbo = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"gpt-3.5-turbo-0613")]
        Gpt3_5Turbo0613 = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"gpt-4")]
        Gpt4 = 2,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"gpt-4-0613")]
        Gpt40613 = 3,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"gpt-4-32k")]
        Gpt432k = 4,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"gpt-4-32k-0613")]
        Gpt432k0613 = 5,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"gpt-4o")]
        Gpt4o = 6,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum RentadexChatProxyStreamBodyModel
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"gpt-3.5-turbo")]
        Gpt3_5Turbo = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"gpt-3.5-turbo-0613")]
        Gpt3_5Turbo0613 = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"gpt-4")]
        Gpt4 = 2,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"gpt-4-0613")]
        Gpt40613 = 3,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"gpt-4-32k")]
        Gpt432k = 4,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"gpt-4-32k-0613")]
        Gpt432k0613 = 5,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"gpt-4o")]
        Gpt4o = 6,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum RentadexImagesCreateBodySize
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"256x256")]
        _256x256 = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"512x512")]
        _512x512 = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = @"1024x1024")]
        _1024x1024 = 2,
    }
}
