using System.Collections.Generic;

namespace Server
{
    public static class Inventory
    {
        public static void Register(Dictionary<string, Handler> handlers)
        {
        }
    }
}
