/*
 * Enumerations for merge mode, log level, secondary-use direction, forbid reason, feed type and
 * order status; several set explicit starting values.
 */
namespace Galririx.SC.Extend.Common
{
	public enum EMergeType { NotMerge, MergeUnsched, MergeSched }
	public enum ELogLevel { Error = 1, Warnning, Info, Debug, Test}
	public enum ESecondaryUseType : int { NoChange = 0, Increment, Decrement }

	public enum EForbidType {NoResource = 1, Resource, SecondaryConstraints, Material, UnKonw}
	public enum EFeedType{Fix = 0, Bottleneck}

	public enum EOrderStatus: int { Suggested = 2, Confirmed, Released }
}
