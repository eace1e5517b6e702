namespace PELVOVAN.Internal.DataManagement.Core
{
	internal abstract partial class PELVOVANDataSite
	{
		/// <summary>
		///     Value of the valid column of a complete row.
		/// </summary>
		internal const int DATABASE_ROW_VALID = 1;

		/// <summary>
		///     Name of the string parameter of the single-parameter queries of the setup scripts
		///     (SelectDbExistenceQuery).
		/// </summary>
		internal const string StringParameterName = "@name";
	}
}
