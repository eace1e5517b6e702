namespace PELVOVAN.Internal.DataManagement.Core
{
	internal abstract partial class PELVOVANDataSite
	{
		/// <summary>
		///     How a command parameter is compared with its column (see CommandParameter.ConditionString).
		/// </summary>
		internal enum CommandParameterCondition
		{
			Equal,
			Greater,
			GreaterOrEqual,
			Less,
			LessOrEqual,
			Like
		}
	}
}
