/*
 * Turns the virtual-type flag into a Russian display label: virtual or physical.
 */
namespace DRADELIN.Base.Warehouse
{
    public class WarehouseHelper
    {
        public static string GetWarehouseType(bool isVirtualType)
        {
            if (isVirtualType) return "Виртуальный";
            
            return "Физический";
        }
        }
}
