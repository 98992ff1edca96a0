// Stand-in of the company server: sign-in, the user's branches, branch settings, permissions and
// the catalogues of products, presentations, warehouses and departments.
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    public static class Session
    {
        public static void Register(Dictionary<string, Handler> handlers)
        {
            handlers["ProductionOrderApp/Login"] = Login;
            handlers["ProductionOrderApp/GetSubsidiaries"] = r => new { subsidiaries = Branches(r).Select(s => new { Value = s.Id.ToString(), Text = s.Name }) };
            handlers["ProductionOrderApp/GetSubsidiariesByUserId"] = r => Reply.Ok(new { subsidiaries = Branches(r).Select(s => new Item { Id = s.Id, Name = s.Name }) });
            handlers["ProductionOrderApp/GetConfiguration"] = GetConfiguration;
            handlers["ProductionOrderApp/GetPermissionByUserId"] = r => Reply.Ok(new { Permissions = Permissions(r.Store, r.User) });
            handlers["ProductionOrderApp/GetProductsBySubsidiary"] = GetProductsBySubsidiary;
            handlers["ProductionOrderApp/GetPresentationsByProduct"] = GetPresentationsByProduct;
            handlers["ProductionOrderApp/GetWarehousesBySubsidiary"] = r => Reply.Ok(new { warehouses = r.Store.Warehouses.Where(w => w.SubsidiaryId == r.Long("subsidiaryId")).Select(w => new Item { Id = w.Id, Name = w.Name }) });
            handlers["ProductionOrderApp/GetDepartmentsBySubsidiary"] = GetDepartmentsBySubsidiary;
        }

        private static object Login(Request r)
        {
            if (r.User == null)
                return Reply.Fail("Usuario o contraseña incorrectos.", 3);
            User u = r.User;
            return Reply.Ok(new
            {
                user = new { u.Id, u.Username, u.Password, u.ClientId, Status = true, u.Name, u.Administrator, u.Email },
                Permissions = Permissions(r.Store, u)
            });
        }

        private static IEnumerable<object> Permissions(Store store, User user)
        {
            return user.Permissions.Select(id => new { Id = id, Description = store.PermissionCatalog.FirstOrDefault(p => p.Id == id)?.Name ?? "", PermissionTypeId = 1 });
        }

        private static IEnumerable<Subsidiary> Branches(Request r) => r.Store.Subsidiaries.Where(s => r.User.Subsidiaries.Contains(s.Id));

        private static object GetConfiguration(Request r)
        {
            Subsidiary branch = Branches(r).FirstOrDefault(s => s.Id == r.Long("subsidiaryId"));
            if (branch == null)
                return Reply.Fail("La sucursal no está asignada al usuario.");
            return Reply.Ok(branch.Configuration);
        }

        private static object GetProductsBySubsidiary(Request r)
        {
            return Reply.Ok(new
            {
                products = r.Store.Products.Select(p => new
                {
                    p.Id, p.Name, p.InternalCode, p.UnitOfMeasureId, UnitOfMeasureName = p.UnitOfMeasure, p.DepartmentId,
                    DepartmentName = r.Store.Departments.FirstOrDefault(d => d.Id == p.DepartmentId)?.Name, ProductTypeId = (short)p.ProductTypeId, ProductTypeName = p.ProductType
                })
            });
        }

        /// <summary>The base unit (id 0, content 1) and then each presentation of the product.</summary>
        private static object GetPresentationsByProduct(Request r)
        {
            Product product = r.Store.Product(r.Long("productId"));
            if (product == null)
                return Reply.Fail("El producto no existe.");
            var presentations = new[] { new Presentation { Id = 0, Name = product.UnitOfMeasure, Content = 1, Barcode = "" } }.Concat(product.Presentations);
            return Reply.Ok(new
            {
                presentations = presentations.Select(p => new { p.Id, p.Name, p.Content, PresentationId = p.Id, ProductId = product.Id, p.Barcode, PresentationName = p.Name })
            });
        }

        private static object GetDepartmentsBySubsidiary(Request r)
        {
            return Reply.Ok(new { departments = r.Store.Departments });
        }
    }
}
