using System.Runtime.Serialization;

namespace MireVio
{
	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public enum ChargebeeSubscriptionUsageBodyEvent_type
	{

        [EnumMember(Value = @"subscription_activated_with_backdating")]
		Subscription_activated_with_backdating = 0,

        [EnumMember(Value = @"subscription_created")]
		Subscription_created = 1,

        [EnumMember(Value = @"subscription_started")]
		Subscription_started = 2,

        [EnumMember(Value = @"subscription_cancelled")]
		Subscription_cancelled = 3,

        [EnumMember(Value = @"subscription_canceled_with_backdating")]
		Subscription_canceled_with_backdating = 4,

        [EnumMember(Value = @"subscription_deleted")]
		Subscription_deleted = 5,

        [EnumMember(Value = @"subscription_changed")]
		Subscription_changed = 6,

        [EnumMember(Value = @"subscription_changed_with_backdating")]
		Subscription_changed_with_backdating = 7,

        [EnumMember(Value = @"subscription_reactivated")]
		Subscription_reactivated = 8,

        [EnumMember(Value = @"subscription_reactivated_with_backdating")]
		Subscription_reactivated_with_backdating = 9,

        [EnumMember(Value = @"subscription_renewed")]
		Subscription_renewed = 10,

        [EnumMember(Value = @"subscription_scheduled_cancellation_removed")]
		Subscription_scheduled_cancellation_removed = 11,

        [EnumMember(Value = @"subscription_changes_scheduled")]
		Subscription_changes_scheduled = 12,

        [EnumMember(Value = @"subscription_scheduled_changes_removed")]
		Subscription_scheduled_changes_removed = 13,

        [EnumMember(Value = @"subscription_paused")]
		Subscription_paused = 14,

	}
}
