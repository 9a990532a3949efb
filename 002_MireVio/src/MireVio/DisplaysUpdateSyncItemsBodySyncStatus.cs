using System.Runtime.Serialization;

namespace MireVio
{
	/// <summary>
	/// The sync status of the pack.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public enum DisplaysUpdateSyncItemsBodySyncStatus
	{

        [EnumMember(Value = @"SYNCING")]
		SYNCING = 0,

        [EnumMember(Value = @"SYNCED")]
		SYNCED = 1,

	}
}
