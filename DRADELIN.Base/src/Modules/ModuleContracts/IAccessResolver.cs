/*
 * Returns a CommonPermitionLevels value for each of nine areas: reading, adding, module functions,
 * modification, deletion, outloading, financial data, reports and flags. The methods take no
 * arguments, so an implementation must draw the level from its own state.
 */
using DRADELIN.Base.UserRoles.RoleModuleSettings;

namespace DRADELIN.Base.Modules.ModuleContracts
{
	public interface IAccessResolver
	{
		CommonPermitionLevels GetDataReadingAccessLevel();
		CommonPermitionLevels GetDataAddingAccessLevel();
		CommonPermitionLevels GetModuleFunctionsAccessLevel();
		CommonPermitionLevels GetDataModificationAccessLevel();
		CommonPermitionLevels GetDataDropAccessLevel();
		CommonPermitionLevels GetDataOutloadingAccessLevel();
		CommonPermitionLevels GetFinancialDataAccessLevel();
		CommonPermitionLevels GetDataReportsAccessLevel();
		CommonPermitionLevels GetFlagsAccessLevel();
	}
}
