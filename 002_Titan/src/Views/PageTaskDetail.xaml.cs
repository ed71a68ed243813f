/*
 * Shows one task as a modal page whose bindings read the task directly. The OK button closes the
 * modal. The new-work-performance button seeds a prefilled work-performance object on
 * PageWorkPerformance's static field from this task. It then switches the main page menu to the
 * work-performance item on the main thread and closes the modal.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageTaskDetail : ContentPage
    {
        private Api.Class.Task iTask = new Api.Class.Task();

        public PageTaskDetail(Api.Class.Task task)
        {
            InitializeComponent();
            iTask = task;
            BindingContext = iTask;
        }

        // Akcia pri kliknuti na Tlacidlo Ok
        private void BtnOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }

        // Akcia pri kliknuti na Tlacidlo Novy pracovny vykon
        private async void BtnAddWorkPerformance_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Job and task ids and names are copied from the current task, and the object is
                // stored before navigation starts.
                PageWorkPerformance.iWorkPerformanceEmpty = new Api.Class.WorkPerformance
                {
                    id_job = iTask.id_job,
                    job = iTask.name_job,
                    id_task = iTask.id,
                    task = iTask.name
                };

                ThreadHelper.RunOnMainThread(async () => 
                {
                    // The menu navigation finishes before the modal is popped, because the pop is
                    // awaited after it.
                    await MainPage.Instance.NavigateFromMenu(Models.MainPageMenuItem.ItemType.WorkPerformance);
                    await Navigation.PopModalAsync();
                });
            }
            catch (Exception ex)
            {
                Utility.WriteError(ex.ToString());
            }
        }
    }
}
