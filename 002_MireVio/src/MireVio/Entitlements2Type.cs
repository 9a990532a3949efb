using System.Runtime.Serialization;

namespace MireVio
{
	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public enum Entitlements2Type
	{

        [EnumMember(Value = @"RENTADEX_BASIC")]
		RENTADEX_BASIC = 0,

        [EnumMember(Value = @"RENTADEX_PLUS")]
		RENTADEX_PLUS = 1,

        [EnumMember(Value = @"RENTADEX_CREATOR")]
		RENTADEX_CREATOR = 2,

        [EnumMember(Value = @"RENTADEX_PRO")]
		RENTADEX_PRO = 3,

	}
}
