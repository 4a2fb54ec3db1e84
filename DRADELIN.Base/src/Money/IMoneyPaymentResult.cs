namespace DRADELIN.Base.Money
{
	/// <summary>
	/// Денежное движение, которое ожидает оплаты (начисление, операция): сумма и состояние её оплаты
	/// </summary>
	public interface IMoneyPaymentResult : IMoney, IPaymentResult
	{
	}
}
