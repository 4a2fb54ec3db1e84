/*
 * Builds an eight-character contract code by sampling characters from the current time, the
 * contract id and the current date. It also counts other contracts that already hold a given code.
 */
using System;
using Tortalor.Aquilon2.Core;
using System.Data;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Dogovors;

namespace DRADELIN.Base.Contracts
{
	public class InnerCodeFactory
	{
		public static string GenerateInternalCode(long contractID)
		{
			var r = new Random(DateTime.Now.Millisecond);
        
			var templateString = DateTime.Now.ToString("HHmmssf");
			templateString += contractID.ToString();
			templateString += DateTime.Now.ToString("yyyyMMdd");
			templateString += contractID.ToString();

			var code = "";
			// With contract id 42 the template is 7 + 2 + 8 + 2 = 19 characters. Each of the eight
			// picks is an index from 0 to 18, and repeats are allowed, so the code alone is not
			// unique.
			for (var i = 0; i < 8; i++)
			{
				var c = r.Next(0, templateString.Length);
				code += templateString[c];
			}

			return code;
		}

		public static bool CheckUniqueInternalCode(long contractID, string internalCode, IDbTransaction transaction)
		{
			var factory = new ContractItemsFactory();
			var filter = factory.CreateNewFilter();
			filter.Condition("InternalCode", internalCode);
			filter.Condition(DbItemField.ID, SearchSign.NotEqual, contractID);

			// The contract's own row is excluded, so re-checking its current code still counts as
			// unique.
			return factory.GetCountByFilter(filter, transaction) == 0;
		}
	}
}
