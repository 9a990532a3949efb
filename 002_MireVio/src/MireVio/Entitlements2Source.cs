using System.Runtime.Serialization;

namespace MireVio
{
	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public enum Entitlements2Source
	{

        [EnumMember(Value = @"SHOPIFY")]
		SHOPIFY = 0,

        [EnumMember(Value = @"CHARGEBEE")]
		CHARGEBEE = 1,

        [EnumMember(Value = @"RECHARGE")]
		RECHARGE = 2,

	}
}
