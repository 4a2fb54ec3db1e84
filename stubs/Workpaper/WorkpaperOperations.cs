// Stands in for the operation, payment-graph and contract-flag members that the workpaper calculation
// engine of another version of the base part adds (big-data partitioning, OFS sub-tasks and their
// expected-payment tasks, the expected payments graph, the contract flag processors), which no part of
// this build holds. Every call that would load, compute or save throws NotSupportedException.
using System;
using System.Collections.Generic;
using System.Data;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Operations;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.Operations
{
	internal enum RelatedTypes
	{
		Operation
	}

	internal enum ContextTypes
	{
		Contract_PaymentGraph
	}

	internal enum OperationBigDataTypes
	{
		TimeShift
	}

	/// <summary>The operation types of the OFS sub-tasks (cash and cashless).</summary>
	internal enum OFSOperationTypes
	{
		OFSCategory,
		OFSCategoryCashless
	}

	/// <summary>Splits big-data items into their stored parts.</summary>
	internal class BigDataPartitioner
	{
		public BigDataPartitioner(IDbTransaction transaction)
		{
			Transaction = transaction;
		}

		public IDbTransaction Transaction { get; private set; }

		public void Add(OperationBigDataItem item, RelatedTypes related, ContextTypes context)
		{
			throw new NotSupportedException("big-data partitioning is not in this build");
		}
	}

	/// <summary>OFS sub-tasks and the operation members they use.</summary>
	internal static class WorkpaperOperations
	{
		public static void CreateSubTask(out Operation operation, OFSOperationTypes operationType, DateTime date, BaseDogovor contract,
			long currentDogovorSum, int debut, int credit, long filial)
		{
			throw new NotSupportedException("OFS sub-tasks are not in this build");
		}

		public static void Specify(this Operation operation)
		{
			throw new NotSupportedException("specifying OFS sub-tasks is not in this build");
		}

		public static void SetExpirationDate(this Operation operation, DateTime expirationDate)
		{
			throw new NotSupportedException("expiration dates of OFS sub-tasks are not in this build");
		}

		public static void AsDate(this Operation operation, OperationBigDataItem item)
		{
			throw new NotSupportedException("dating OFS sub-tasks by big-data items is not in this build");
		}

		public static Operation GetChild(this Operation operation, OperationBigDataTypes type)
		{
			throw new NotSupportedException("child OFS sub-tasks are not in this build");
		}

		public static BaseDogovor GetDogovorInfo(this OperationBigDataItem item, IDbTransaction transaction)
		{
			throw new NotSupportedException("the contract of a workpaper big-data item is not in this build");
		}

		public static bool IsKassaPayment(this OperationBigDataItem item)
		{
			throw new NotSupportedException("the payment source of a workpaper big-data item is not in this build");
		}

		public static long DocFilial(this OperationBigDataItem item)
		{
			throw new NotSupportedException("the document branch of a workpaper big-data item is not in this build");
		}
	}
}

namespace DRADELIN.Base.FinTech.PaymentGraph
{
	/// <summary>The expected payments graph and its expected-payment tasks.</summary>
	internal static class WorkpaperPaymentGraph
	{
		public static PaymentGraphInfo CreateExpectedPaymentsGraph(BaseDogovor contract, DateTime date, IDbTransaction transaction, string path)
		{
			throw new NotSupportedException("the expected payments graph is not in this build");
		}

		public static List<FlagInfo> FlagsList(this PaymentGraphInfo graph)
		{
			throw new NotSupportedException("flags of the expected payments graph are not in this build");
		}

		public static long ExpPayTaskId(this PaymentGraphItem item)
		{
			throw new NotSupportedException("expected-payment tasks are not in this build");
		}

		public static int ExpPayTaskTypeId(this PaymentGraphItem item)
		{
			throw new NotSupportedException("expected-payment tasks are not in this build");
		}

		public static DateTime DateChanged(this PaymentGraphItem item)
		{
			throw new NotSupportedException("change dates of expected payments are not in this build");
		}
	}
}

namespace DRADELIN.Base.Contracts.Processors.Common
{
	internal static class SetContractFlag
	{
		public static bool Process(long contractId, long userId, string userName, List<FieldValidResult> fields, bool option, IDbTransaction transaction, out Exception exception)
		{
			throw new NotSupportedException("the contract flag processor is not in this build");
		}
	}

	internal static class RemoveContractFlag
	{
		public static bool Process(long contractId, long userId, string userName, List<FieldValidResult> fields, bool option, IDbTransaction transaction, out Exception exception)
		{
			throw new NotSupportedException("the contract flag processor is not in this build");
		}
	}
}
