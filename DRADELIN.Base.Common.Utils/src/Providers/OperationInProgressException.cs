/*
 * Exception for an operation that cannot run while another is in progress; it requires the other
 * operation's name and appends it to a fixed Russian-language message.
 */
using System;

// ReSharper disable once CheckNamespace
namespace DRADELIN.Base.Common.Utils.Providers
{
	public class OperationInProgressException : Exception
	{
		public OperationInProgressException(string operationName)
		{
			OperationName = operationName ?? throw new ArgumentNullException(nameof(operationName)); 
		}

		public string OperationName { get; }

		public override string Message => $"Операция не может быть выполнена, т.к. сейчас выполняется другая: {OperationName}";
	}
}
