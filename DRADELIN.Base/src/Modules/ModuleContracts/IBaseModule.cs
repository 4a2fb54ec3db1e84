/*
 * A module contract that adds settable ids and a role flag to Register and Dispose.
 */
using System;

namespace DRADELIN.Base.Modules.ModuleContracts
{
	public interface IBaseModule : IRegisterable, IDisposable
	{
		string ModuleId { get; set; }

		string BaseModuleId { get; }

		bool IsRoleModule { get; set; }
	}
}
