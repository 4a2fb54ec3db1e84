/*
 * Holds check settings as plain properties. The list properties start empty rather than null,
 * LogFolderPath starts as an empty string, and the constructor sets BeginHour to 4 and EndHour to
 * 10.
 */
using OBBELOR.Libs;
using System.Collections.Generic;
using DRADELIN.Base;
using DRADELIN.Base.Common.Core;
using Tortalor.KORM;
using DRADELIN.Base.Common.Transactions;
namespace DRADELIN.Common.CircleCheck
{
	public class Config 
	{
		public bool EnableDetailLog { get; set; }
		public bool Enabled { get; set; }
		public string LogFolderPath { get; set; } = "";
		public bool DetailLogOn { get; set; }
		public List<int> Days { get; set; } = new List<int>();
		public int DayLimit { get; set; }
		public List<string> ContractTypes { get; set; } = new List<string>();
		public int ShitCreationDays { get; set; }
		public bool UseGibdd3 { get; set; }

		public int BeginHour { get; set; }
		public int EndHour { get; set; }

		public Config()
		{
			BeginHour = 4;
			EndHour = 10;
		}
	}
}
