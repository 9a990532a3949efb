using System.Runtime.Serialization;

namespace MireVio
{
	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public enum RentadexCharacters2Pronouns
	{

        [EnumMember(Value = @"HE")]
		HE = 0,

        [EnumMember(Value = @"SHE")]
		SHE = 1,

        [EnumMember(Value = @"THEY")]
		THEY = 2
	}
}
