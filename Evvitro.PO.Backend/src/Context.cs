using System;
using System.Collections.Generic;
using System.Net.Http;
using Evvitro.PO.Backend.Entities.Admin;

namespace Evvitro.PO.Backend
{
    /// <summary>
    /// Session state of the program: the server, the signed-in user and permissions, the branch
    /// chosen and that branch's settings.
    /// </summary>
    public static class Context
    {
        /// <summary>Absolute address of the server, ending with a slash.</summary>
        public static string Server { get; private set; }
        /// <summary>Shared client whose base address is Server.</summary>
        public static HttpClient Client { get; private set; }
        public static Entities.User User { get; set; }
        public static Entities.Subsidiary Subsidiary { get; set; }
        public static List<Permission> Permissions { get; set; }

        #region Configuración de la sucursal
        public static string PO_PrefixBarCode { get; set; }
        public static short PO_StartPositionInternalCode { get; set; }
        public static short PO_LengthInternalCode { get; set; }
        public static short PO_StartPositionBatch { get; set; }
        public static short PO_LengthBatch { get; set; }
        public static bool PO_IncludeQtyInBarCode { get; set; }
        public static short PO_StartPositionQtyInBarCode { get; set; }
        public static short PO_LengthQtyInBarCode { get; set; }
        public static bool AllowPartialLoadPO { get; set; }
        public static bool IsShowAcceptAllTransfer { get; set; }
        #endregion

        public static void SetServer(string url)
        {
            Server = url;
            Client = new HttpClient { BaseAddress = new Uri(url) };
        }
    }
}
