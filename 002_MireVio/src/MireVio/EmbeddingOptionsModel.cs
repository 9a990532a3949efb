using System.Runtime.Serialization;

namespace MireVio
{
	/// <summary>
	/// The embedding model to use
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public enum EmbeddingOptionsModel
	{

        [EnumMember(Value = @"text-embedding-3-small")]
		TextEmbedding3Small = 0,

        [EnumMember(Value = @"text-embedding-3-large")]
		TextEmbedding3Large = 1,

        [EnumMember(Value = @"text-embedding-ada-002")]
		TextEmbeddingAda002 = 2,

	}
}
