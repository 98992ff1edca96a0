using System.Collections.Generic;

namespace Server
{
    public static class ProductionOrders
    {
        public static void Register(Dictionary<string, Handler> handlers)
        {
        }
    }
}
