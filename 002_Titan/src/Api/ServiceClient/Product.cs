/*
 * Asks the server for a product (by code, EAN, ID or operation) or a stock balance, and creates
 * products; lookups send their argument as a path segment with no body, while Create sends the
 * product as the body.
 */
using System;

namespace Api.ServiceClient
{
    public class Product : ServiceClientBase, Class.Product.IProductClient
    {
        public Class.Product GetByCode(String sCode) { return Call<Class.Product>("GetByCode", null, sCode); }
        public Class.Product GetByEan(String sEan) { return Call<Class.Product>("GetByEan", null, sEan); }
        public Class.Product GetByID(int id) { return Call<Class.Product>("GetByID", null, id); }
        public Class.Product GetByTlgpOperation(int id) { return Call<Class.Product>("GetByTlgpOperation", null, id); }
        public Decimal GetStockBalance(int id) { return Call<Decimal>("GetStockBalance", null, id); }
        public Class.State Create(Class.Product iProduct) { return Call<Class.State>("Create", iProduct); }
    }
}
