/*
 * Each FinesProcessor read builds a new processor around a binder from the settable
 * FinesBinderCreator; with no creator set, the binder is null.
 */
using System;
using DRADELIN.Base.Common.Utils.Delegates;

namespace DRADELIN.Base.VehicleFines {
	public static class FinesComponentsFactory {
		public static Func<IFinesBinder> FinesBinderCreator;
		
		public static IFinesBinder FinesBinder => FinesBinderCreator?.SafeInvoke();
		
		public static IFinesProcessor FinesProcessor => new FinesProcessor(FinesBinder);
	}
}
