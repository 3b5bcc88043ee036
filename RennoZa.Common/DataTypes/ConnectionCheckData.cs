/*
 * Plain result holder for a connection check: two flags and an interface number, all starting at
 * false or zero.
 */
namespace RennoZa.Common.DataTypes
{
    public class ConnectionCheckData
    {
        public bool Success = false;
        public bool HasConnection  = false;
        public uint Interface  = 0;
    }
}
