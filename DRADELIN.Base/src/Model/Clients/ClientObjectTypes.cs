namespace DRADELIN.Base.Model.Clients
{	
	/// <summary>Типы объектов операции на завязку с клиентами (Timeline)</summary>
    public enum ClientObjectTypes
	{
		/// <value>Контакт</value>
		Contact = -1,
		
		/// <value>Клиент</value>
        Contractor = 0
	}
}
