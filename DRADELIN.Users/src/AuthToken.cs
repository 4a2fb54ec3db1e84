/*
 * Holds one issued authentication token: the owning Client, the external user id and name, and the
 * caller's IP, all fixed at construction and exposed read-only.
 */
using System;

namespace DRADELIN.Users
{
	public class AuthToken
	{
		protected Client _client = null;

		protected string _ip = "";
		protected string _externalId = "";
		protected string _externalName = "";
		/// <summary>
		/// Creation time and token Guid are set when the object is built, so each instance gets a
		/// fresh random Guid and a local-clock timestamp.
		/// </summary>
		protected DateTime _creationTime = DateTime.Now;
		protected Guid _token = Guid.NewGuid();

		public AuthToken(Client client, string externalId, string externalName, string ip)
		{
			_ip = ip;
			_client = client;
			_externalName = externalName;
			_externalId = externalId;
		}

		public string IP
		{
			get { return _ip;  }
		}

		public Client Client
		{
			get { return _client; }
		}

		public string ExternalId 
		{
			get { return _externalId; }
		} 

		public string ExternalName
		{
			get { return _externalName; }
		}

		public System.DateTime CreationTime
		{
			get { return _creationTime; }
		}

		public Guid Token
		{
			get { return _token; }
		}
	}
}
