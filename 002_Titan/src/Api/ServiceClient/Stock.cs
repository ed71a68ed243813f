/*
 * Stock queries by product, stock or place id. Every argument is an int path segment, so no call
 * has a body. GetBalanceStock returns a Decimal and takes the product id first, then the stock id,
 * and the path keeps that order.
 */
using System;
using System.Collections.Generic;

namespace Api.ServiceClient
{
    public class Stock : ServiceClientBase, Class.Stock.IStockClient
    {
        public List<Class.Stock> GetList() { return Call<List<Class.Stock>>("GetList", null); }
        public List<Class.Stock> GetBalanceList(int id_product) { return Call<List<Class.Stock>>("GetBalanceList", null, id_product); }
        public Decimal GetBalanceStock(int id_product, int id_stock) { return Call<Decimal>("GetBalanceStock", null, id_product, id_stock); }
        public List<Class.Stock.Division> GetProductDivisionList(int id_product) { return Call<List<Class.Stock.Division>>("GetProductDivisionList", null, id_product); }
        public List<Class.Stock.Division> GetPlaceDivisionList(int id_place) { return Call<List<Class.Stock.Division>>("GetPlaceDivisionList", null, id_place); }
    }
}
