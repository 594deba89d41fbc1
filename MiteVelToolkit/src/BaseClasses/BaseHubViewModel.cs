namespace MiteVelToolkit.BaseClasses
{
    /// <summary>
    /// The view model of a hub page: a page of the shell named by its hub id, under which other
    /// parts place their tiles and pages.
    /// </summary>
    public class BaseHubViewModel : BaseViewModel
    {
        protected readonly string _hubId;

        public BaseHubViewModel(string hubId)
        {
            _hubId = hubId;
        }
    }
}
