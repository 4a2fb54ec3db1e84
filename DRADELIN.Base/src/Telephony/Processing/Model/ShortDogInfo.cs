/*
 * Fills a contract summary from the current row of an SqlDataReader: the id and number are copied,
 * the numeric state is turned into text by ContractsHelper, the creation date is formatted as
 * dd.MM.yyyy, and two columns are joined with a comma.
 */
using System;
using System.Data.SqlClient;
using DRADELIN.Base.Contracts;

namespace DRADELIN.Base.Telephony.Processing.Model
{
	public class ShortDogInfo
	{
		public long Id = -1;
		public string StringNumber = "";
		public string StringState = "";
		public string OpenedDate = "";
		public string SomeValue = "";

		public ShortDogInfo( SqlDataReader reader )
		{
			StringNumber = reader[ "property_1_133" ].ToString();
			Id = Convert.ToInt64( reader[ "id" ] );
			StringState = ContractsHelper.GetDogovorStringState( Convert.ToInt64( reader[ "property_1_48" ] ) );
			OpenedDate = Convert.ToDateTime( reader["creationDate"] ).ToString( "dd.MM.yyyy" );
			SomeValue = reader[ "property_1_85" ] + ", " + reader[ "property_1_15" ];
		}
	}
}
