// Stands in for the workpaper calculation engine of another version of the base part (workpaper
// calculations run against a contract, their stored results and values, and the section log they
// write to), which no part of this build holds. Value holders only hold their values; every call
// that would load, compute, write or save throws NotSupportedException.
using System;
using System.Collections.Generic;
using System.Data;
using DRADELIN.Base.Dogovors;

namespace DRADELIN.Base.Calculations
{
	/// <summary>A value handed to a workpaper calculation.</summary>
	internal class AutoCalculationValue
	{
		public AutoCalculationValue(object value)
		{
			Value = value;
		}

		public object Value { get; private set; }
	}

	internal enum DbObjectType
	{
		PRP
	}

	/// <summary>A stored value of a workpaper calculation result.</summary>
	internal class DbValue
	{
		public object Parent { get; set; }
		public string Key { get; set; }
		public DbObjectType ObjectType { get; set; }
		public object ObjectValue { get; set; }
		public DateTime DateProperty { get; set; }
	}

	/// <summary>The outcome of a workpaper calculation run.</summary>
	internal class CalculationResult
	{
		public Exception LastError { get; set; }
	}

	/// <summary>A stored workpaper calculation result.</summary>
	internal class WorkpaperCalculationResult
	{
		public long ID { get; set; }
		public object DBItem { get; set; }

		public void SetTaskProperty(string name, DbValue value)
		{
			throw new NotSupportedException("storing workpaper calculation values is not in this build");
		}
	}

	/// <summary>The workpaper calculation of the given name for a contract.</summary>
	internal class WorkpaperCalculationCompilator
	{
		public WorkpaperCalculationCompilator(BaseDogovor contract, string name)
		{
			Contract = contract;
			Name = name;
		}

		public BaseDogovor Contract { get; private set; }
		public string Name { get; private set; }

		public WorkpaperCalculationResult LastResult
		{
			get { throw new NotSupportedException("workpaper calculation results (" + Name + ") are not in this build"); }
		}

		public Dictionary<string, DbValue> GetCurrentValues()
		{
			throw new NotSupportedException("workpaper calculation values (" + Name + ") are not in this build");
		}

		public CalculationResult Execute(Dictionary<string, AutoCalculationValue> values, IDbTransaction transaction)
		{
			throw new NotSupportedException("the workpaper calculation " + Name + " is not in this build");
		}
	}

	/// <summary>The section log of the workpaper calculations.</summary>
	internal static class LogManager
	{
		public static void WriteSectionPart(string message, string section, int level = 0)
		{
			throw new NotSupportedException("the workpaper section log is not in this build");
		}
	}

	/// <summary>Contract members of the workpaper calculation engine.</summary>
	internal static class WorkpaperContractExtensions
	{
		public static bool RecalcForExceptAndProfitOrRisk(this RennoLio.Dogovor.DogovorInfo contract, IDbTransaction transaction, out decimal profitOrRisk, out decimal except)
		{
			throw new NotSupportedException("the workpaper recalculation of except and profit-or-risk is not in this build");
		}
	}
}
