using static LANBEREX.InterOp.Api;

namespace DRADELIN.Spec.Classes
{

    /// <summary>
    /// Делегат для уведомления об изменении текущего акта
    /// </summary>
    public delegate void ActChangedEvent(object sender, ActInfo actInfo);

    /// <summary>
    /// Делегат для уведомления об изменении текущей модификации
    /// </summary>
    public delegate void ModificationChangedEvent(object sender, ModificationInfo mod, ActInfo actInfo);
}
