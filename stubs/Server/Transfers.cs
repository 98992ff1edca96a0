using System.Collections.Generic;

namespace Server
{
    public static class Transfers
    {
        public static void Register(Dictionary<string, Handler> handlers)
        {
        }
    }
}
