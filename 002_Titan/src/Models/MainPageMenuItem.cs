/*
 * Describes the app's main menu: GenerateMainMenu builds the full set of menu entries, each with
 * an ItemType id, a Slovak title, an icon file name and a flag for whether it appears in the page
 * menu. ItemType names every destination the menu can point to, including some that
 * GenerateMainMenu never adds. Entries with ShowInPageMenu set to false are still in the list, so
 * code reading it can tell listed pages from hidden ones by that flag.
 */
using System.Collections.Generic;

namespace Titan.Models
{
    public class MainPageMenuItem
    {
        /// <summary>
        /// Builds a new list on each call, so a caller can change or reorder it without affecting
        /// later calls. The list has 22 entries. Six of them (AttendanceSystemActivity, Income,
        /// IncomeNegative, IncomeDelivery, WorkPerformance, Place) have ShowInPageMenu false, which
        /// leaves 16 shown. List order follows the initializer, not the enum order.
        /// </summary>
        public static List<MainPageMenuItem> GenerateMainMenu()
        {
            // Several entries share an icon: plus for receipts, minus for issues, building for
            // delivery notes, timer for the activity and work-performance items, and car for both
            // despatch entries.
            return new List<MainPageMenuItem>()
            {
                new MainPageMenuItem(){ Id = ItemType.Home, Title = "Domov", Image = "img_home_home.png", ShowInPageMenu = true },
                new MainPageMenuItem(){ Id = ItemType.AttendanceSystemActivity, Title = "Aktivity", Image = "img_home_timer.png", ShowInPageMenu = false },
                new MainPageMenuItem(){ Id = ItemType.IncomeList, Title = "Príjemky", Image = "img_home_plus.png", ShowInPageMenu = true},
                new MainPageMenuItem(){ Id = ItemType.IncomeListNegative, Title = "Výdajky", Image = "img_home_minus.png", ShowInPageMenu = true},
                new MainPageMenuItem(){ Id = ItemType.IncomeListDelivery, Title = "Dodacie listy", Image = "img_home_building.png", ShowInPageMenu = true},
                new MainPageMenuItem(){ Id = ItemType.Income, Title = "Nová príjemka", Image = "img_home_plus.png", ShowInPageMenu = false},
                new MainPageMenuItem(){ Id = ItemType.IncomeNegative, Title = "Nová výdajka", Image = "img_home_minus.png", ShowInPageMenu = false},
                new MainPageMenuItem(){ Id = ItemType.IncomeDelivery, Title = "Nový dodací list", Image = "img_home_building.png", ShowInPageMenu = false},
                new MainPageMenuItem(){ Id = ItemType.TaskList, Title = "Úlohy", Image = "img_home_list.png", ShowInPageMenu = true},
                new MainPageMenuItem(){ Id = ItemType.OrderList, Title = "Objednávky", Image = "img_home_basket.png", ShowInPageMenu = true},
                new MainPageMenuItem(){ Id = ItemType.JobList, Title = "Požiadavky", Image = "img_home_list.png", ShowInPageMenu = true},
                new MainPageMenuItem(){ Id = ItemType.Despatch, Title = "Expedícia výdaj", Image = "img_home_car.png", ShowInPageMenu = true},
                new MainPageMenuItem(){ Id = ItemType.DespatchIncome, Title = "Expedícia príjem", Image = "img_home_car.png", ShowInPageMenu = true},
                new MainPageMenuItem(){ Id = ItemType.WorkPerformance, Title = "Pracovný výkon", Image = "img_home_timer.png", ShowInPageMenu = false},
                new MainPageMenuItem(){ Id = ItemType.WorkPerformanceList, Title = "Pracovné výkony", Image = "img_home_timer.png", ShowInPageMenu = true},
                new MainPageMenuItem(){ Id = ItemType.Products, Title = "Produkty", Image = "img_home_product.png", ShowInPageMenu = true},
                new MainPageMenuItem(){ Id = ItemType.Place, Title = "Umiestnenie produktov", Image = "img_home_product.png", ShowInPageMenu = false},
                new MainPageMenuItem(){ Id = ItemType.Attachments, Title = "Prílohy", Image = "img_home_file.png", ShowInPageMenu = true},
                new MainPageMenuItem(){ Id = ItemType.Settings, Title = "Nastavenia", Image = "img_home_settings.png", ShowInPageMenu = true},
                new MainPageMenuItem(){ Id = ItemType.Help, Title = "Nápoveda", Image = "img_home_info.png", ShowInPageMenu = true},
                new MainPageMenuItem(){ Id = ItemType.Logout, Title = "Odhlásiť", Image = "img_home_logout.png", ShowInPageMenu = true},
                new MainPageMenuItem(){ Id = ItemType.Shutdown, Title = "Ukončiť", Image = "img_home_shutdown.png", ShowInPageMenu = true}
            };
        }

        /// <summary>
        /// Identifies the menu destination. No two entries in GenerateMainMenu share a value, so a
        /// lookup by Id finds at most one entry.
        /// </summary>
        public ItemType Id { get; set; }

        /// <summary>
        /// Popisok
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Obrázok
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// Zobrazuje sa v menu?
        /// </summary>
        public bool ShowInPageMenu { get; set; }

        /// <summary>
        /// Values are implicit and count up from 0 in declaration order, so inserting or reordering
        /// members changes the numbers of the members after them. Empty, Order, Job and
        /// AttendanceSystem are not used by GenerateMainMenu.
        /// </summary>
        public enum ItemType
        {
            /// <summary>
            /// Empty is first, so it has value 0 and is what default(ItemType) and an unassigned Id
            /// give.
            /// </summary>
            Empty,
            IncomeList,
            IncomeListNegative,
            IncomeListDelivery,
            Income,
            IncomeNegative,
            IncomeDelivery,
            Order,
            OrderList,
            Job,
            JobList,
            TaskList,
            Despatch,
            DespatchIncome,
            WorkPerformance,
            WorkPerformanceList,
            Home,
            Products,
            Place,
            Attachments,
            AttendanceSystem,
            AttendanceSystemActivity,
            Settings,
            Logout,
            Shutdown,
            Help
        }
    }
}
