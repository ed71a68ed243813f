/*
 * Works out the price of an income item, shows a missing-role alert, and looks up a product by
 * barcode. GetIncomeItemPrice returns the average price for receipts. For issues and delivery
 * notes it starts from the product's sale price, optionally strips VAT, then changes it by the
 * partner rebate and the product discount, as chosen by Storage.Settings. Problems are reported
 * through MainPage alerts posted with ThreadHelper.RunOnMainThread or are written to the error
 * log; a price is returned in every case. GetProductByBarcode tries an id lookup, then EAN, then
 * product code, through Api.ServiceClient.Product.
 */
using Product = Api.Class.Product;
using ServiceException = Api.Class.ServiceException;
using System;
using Titan.Views;
using Xamarin.Forms;

namespace Titan.Services
{
    public static class Global
    {
        /// <summary>
        /// iType is compared with Database.Class.Income.IncomeType values. A companyID above 0 is
        /// needed for either rebate mode; otherwise an alert is shown and a fallback price is used.
        /// A rebate lookup calls the partner service each time.
        /// </summary>
        public static decimal GetIncomeItemPrice(int iType, int iCompanyID, Product iProduct)
        {
            // Zero, which is the result for an iType matching none of the three income types
            // handled below.
            decimal decPrice = new decimal();

            try
            {
                decimal decPriceAverage = iProduct.price_average;
                decimal decPriceSale = iProduct.price;
                decimal decVat = (decimal)iProduct.vat;
                decimal decPriceSaleDiscount = iProduct.price_discount;

                // Receipts always take price_average, and none of the settings below apply to
                // them.
                if (iType == (int)Database.Class.Income.IncomeType.Income) // ak sa jedná príjemku typu príjem
                {
                    decPrice = decPriceAverage;
                }

                // From here, decPrice is replaced in sequence by each block whose setting matches.
                if (iType == (int)Database.Class.Income.IncomeType.IncomeNegative || iType == (int)Database.Class.Income.IncomeType.IncomeDelivery) // ak sa jedná výdajku alebo dodací list, určí sa cena položky podľa nastavenia aplikácie
                {
                    // Strips VAT from both the sale and the discount price when the sale price
                    // includes VAT. Example: price 120 with VAT 20 gives 120 / (120 / 100) =
                    // 100.0000. A discount of 0 is left untouched, so it still means no discount.
                    if (Storage.Settings.Instance.IncomeNegativeItemSaleIsWithVAT == true && decVat > 0)
                    {
                        decPriceSale = Math.Round((decPriceSale / ((new decimal(100) + decVat) / new decimal(100))), 4);

                        if (decPriceSaleDiscount > decimal.Zero)
                        {
                            decPriceSaleDiscount = Math.Round((decPriceSaleDiscount / ((new decimal(100) + decVat) / new decimal(100))), 4);
                        }
                    }


                    // Default result for issues and delivery notes: the net sale price. It stays
                    // the result if the price setting matches none of the three values compared
                    // below.
                    decPrice = decPriceSale;

                    /**
                     * V prípade normálnej predajnej ceny položky kontrolujeme, či je definovaná zľava pri položke
                     *  Ak nie je používa sa cena z produktu, ak je zľava použije sa zľava
                     */
                    if (Storage.Settings.Instance.IncomeNegativeItemSalePrice == Storage.Settings.IncomeNegativeItemSalePriceType.EndUserPrice)
                    { 
                        // EndUserPrice takes the discount price whenever it is above zero and
                        // lower than the sale price, so a discount higher than the sale price is
                        // ignored.
                        decPrice = decPriceSale;

                        if (decPriceSaleDiscount > decimal.Zero)
                        {
                            if (decPriceSaleDiscount < decPrice)
                            {
                                decPrice = decPriceSaleDiscount;
                            }
                        }
                    }

                    if (Storage.Settings.Instance.IncomeNegativeItemSalePrice == Storage.Settings.IncomeNegativeItemSalePriceType.EndUserPriceWithRabat)
                    {
                        // Without a selected partner no rebate can be read, so the price stays the
                        // sale price set at 175 and the user is told why.
                        if (iCompanyID > 0)
                        {
                            try
                            {
                                decPrice = decPriceSale;

                                // If this call throws, decPrice has already been reset to the sale
                                // price, so the sale price is returned after the alert.
                                decimal decPartnerRebat = new Api.ServiceClient.Partner().GetRabat(iCompanyID);

                                if (decPartnerRebat != decimal.Zero)
                                {
                                    // Example: sale price 100 with a rebate of 10 gives 100 - 100
                                    // * 0.10 = 90.
                                    decPrice = decPrice - (decPrice * (decPartnerRebat / new decimal(100)));

                                    if (decVat > 0)
                                    {
                                        // Rounds the gross price to two decimals and converts it
                                        // back to net, so the net price yields a whole-cent gross.
                                        // Example: 90 with VAT 20 gives 108.00 gross, and 108 /
                                        // 1.2 = 90.0000 net.
                                        decPrice = Math.Round(Math.Round(decPrice * ((new decimal(100) + decVat) / new decimal(100)), 2) / ((new decimal(100) + decVat) / new decimal(100)), 4);
                                    }
                                    else
                                    {
                                        decPrice = Math.Round(decPrice, 2);
                                    }
                                }

                                // A positive discount price still wins if it is lower than the
                                // rebated price.
                                if(decPriceSaleDiscount > decimal.Zero)
                                {
                                    if(decPriceSaleDiscount < decPrice)
                                    {
                                        decPrice = decPriceSaleDiscount;
                                    }
                                }
                            }
                            catch (Api.Class.ServiceException objException)
                            {
                                Utility.ApiExceptionAlert(objException);
                            }
                            catch (Exception)
                            {
                                ThreadHelper.RunOnMainThread(async () =>
                                {
                                    await MainPage.Instance.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                                });
                            }
                        }
                        else
                        {
                            ThreadHelper.RunOnMainThread(async () =>
                            {
                                await MainPage.Instance.DisplayAlert("Cena položky", "Ak chcete, aby bola predajná cena položky s odpočítaným rabatom (%) vybraného odberateľa (aktuálne predvolené nastavenie), tak pred pridaním položky musíte vybrať odberateľa. Na položke bola použitá predajná cena položky bez aplikovaného rabatu.", "Ok");
                            });
                        }
                    }

                    // AverageWithRabat starts from the average purchase price and adds the rebate
                    // instead of subtracting it. Example: average 50 with a rebate of 10 gives 50
                    // + 5 = 55. The product discount is not applied here, and a zero rebate only
                    // triggers an alert.
                    if (Storage.Settings.Instance.IncomeNegativeItemSalePrice == Storage.Settings.IncomeNegativeItemSalePriceType.AverageWithRabat)
                    {
                        if (iCompanyID > 0)
                        {
                            try
                            {
                                decPrice = decPriceAverage;

                                decimal decPartnerRebat = new Api.ServiceClient.Partner().GetRabat(iCompanyID);

                                if (decPartnerRebat != decimal.Zero)
                                {
                                    decPrice = decPrice + (decPrice * (decPartnerRebat / new decimal(100)));
                                }
                                else
                                {
                                    ThreadHelper.RunOnMainThread(async () =>
                                    {
                                        await MainPage.Instance.DisplayAlert("Cena položky", "Pozor! Vybraný odberateľ má nastavený nulový rabat. Na položke bola použitá priemerná nákupná cena položky.", "Ok");
                                    });
                                }
                            }
                            catch (Api.Class.ServiceException objException)
                            {
                                Utility.ApiExceptionAlert(objException);
                            }
                            catch (Exception)
                            {
                                ThreadHelper.RunOnMainThread(async () =>
                                {
                                    await MainPage.Instance.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                                });
                            }
                        }
                        else
                        {
                            // With no partner selected, the average price is used instead of the
                            // net sale price set at 175.
                            decPrice = decPriceAverage;

                            ThreadHelper.RunOnMainThread(async () =>
                            {
                                await MainPage.Instance.DisplayAlert("Cena položky", "Ak chcete, aby bola použitá priemerná nákupná (skladová) cena položky s pripočítaným rabatom (%) vybraného odberateľa (aktuálne predvolené nastavenie), tak pred pridaním položky musíte vybrať odberateľa. Na položke bola použitá priemerná nákupná cena položky.", "Ok");
                            });
                        }
                    }
                }
            }
            catch(Exception objException)
            {
                // An unexpected error is only logged. The method returns whatever decPrice held at
                // that point, which may be 0.
                Utility.WriteError(objException.ToString());
            }

            return decPrice;
        }

        /// <summary>
        /// Posts the insufficient-rights alert with the given page title as its heading; any error
        /// raised while posting it is logged, not rethrown.
        /// </summary>
        public static void ShowRoleDisplayAlert(string sPageTitle)
        {
            try
            {
                ThreadHelper.RunOnMainThread(async () =>
                {
                    await MainPage.Instance.DisplayAlert(sPageTitle, "Nemáte dostatočné práva na prístup do vybranej sekcie. Požiadajte administrátora o pridelenie potrebných užívateľských rolí.", "Ok");
                });
            }
            catch(Exception objException)
            {
                Utility.WriteError(objException.ToString());
            }
        }

        /// <summary>
        /// Returns a new Product when nothing is found or a ServiceException occurs. Only
        /// ServiceException is caught here, so a null sBarcode or any other exception reaches the
        /// caller.
        /// </summary>
        public static Product GetProductByBarcode(string sBarcode)
        {
            Product objProduct = new Product();

            try
            {
                // A "999_" prefix marks an internal product id. The text after the prefix is
                // converted with ToInt and looked up with GetByID.
                if (sBarcode.StartsWith("999_"))
                {
                    if (objProduct.id == 0)
                    {
                        objProduct = new Api.ServiceClient.Product().GetByID(sBarcode.Replace("999_", "").ToInt());
                    }
                }
                else
                {
                    if (objProduct.id == 0)
                    {
                        try
                        {
                            // Any failure of the EAN lookup is ignored, so the code lookup below
                            // is still tried.
                            objProduct = new Api.ServiceClient.Product().GetByEan(sBarcode);
                        }
                        catch
                        {

                        }
                    }

                    // Runs only if the EAN lookup found no product (id still 0).
                    if (objProduct.id == 0)
                    {
                        objProduct = new Api.ServiceClient.Product().GetByCode(sBarcode);
                    }
                }
            }
            catch (ServiceException)
            {

            }

            return objProduct;
        }
    }
}
