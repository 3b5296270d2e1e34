/*
 * Sets up the Android app's dependency container. It points the common service locator at
 * SimpleIoc's default container, then registers an HttpClient bound to the API root, the platform
 * service implementations, the view models and the offline content controller. All registrations
 * happen in the constructor, so the first read of SharedInstance performs them.
 */
using TALDANIA.ViewModel;
using GalaSoft.MvvmLight.Ioc;
using TALDANIA.Droid.Services;
using CommonServiceLocator;
using System.Net.Http;
using System;

namespace TALDANIA.Droid
{
    public class ViewModelLocator : BaseViewModelLocator
    {
        private static ViewModelLocator instance;
        /// <summary>
        /// The first read constructs the locator, and with it every registration; later reads
        /// return that same object.
        /// </summary>
        public static ViewModelLocator SharedInstance
        {
            get
            {
                if(instance == null)
                {
                    instance = new ViewModelLocator();
                }
                return instance;
            }
        }

        private static Uri BaseAddress = new Uri("https://core-prod.api.example/v1/");
        private static Uri CdnBaseAddress = new Uri("https://cdn-prod.images.example/");
        public override Uri CdnBaseUri
        {
            get { return CdnBaseAddress; }
        }

        public ViewModelLocator()
        {
            // After this, ServiceLocator.Current resolves from SimpleIoc.Default.
            ServiceLocator.SetLocatorProvider(() => new SimpleIocServiceLocator());

            // An HttpClient already in the container is kept, so this base address applies only
            // when none was registered.
            if (!SimpleIoc.Default.IsRegistered<HttpClient>())
            {
                // With the trailing slash on the base address, a relative request path such as
                // "stories" resolves to the full path under "v1/" instead of replacing that
                // segment.
                SimpleIoc.Default.Register<HttpClient>(() => 
                    new HttpClient() { BaseAddress = BaseAddress }
                );
            }

            // These interface mappings let the view models registered below receive their service
            // dependencies through their constructors.
            SimpleIoc.Default.Register<ISchedulerService, SchedulerService>();
            SimpleIoc.Default.Register<IFileStore, SystemIOFileStore>();
            SimpleIoc.Default.Register<IDeviceService, DeviceService>();
            SimpleIoc.Default.Register<IAccountService, AccountService>();
            SimpleIoc.Default.Register<IStoryService, StoryService>();
            SimpleIoc.Default.Register<IOfflineContentService, OfflineContentService>();
            SimpleIoc.Default.Register<IAudioPlayerService, AudioPlayerService>();
            SimpleIoc.Default.Register<IAnalyticsService, AnalyticsService>();
            SimpleIoc.Default.Register<IAdsService, AdsService>();
            SimpleIoc.Default.Register<AccountViewModel>();
            SimpleIoc.Default.Register<NewsViewModel>();
            SimpleIoc.Default.Register<PodcastsViewModel>();
            SimpleIoc.Default.Register<DiscoverViewModel>();
            SimpleIoc.Default.Register<ChannelsViewModel>();
            SimpleIoc.Default.Register<ListenerViewModel>();
            SimpleIoc.Default.Register<TutorialSlidesViewModel>();
            SimpleIoc.Default.Register<MyQueueViewModel>();
            SimpleIoc.Default.Register<ListeningViewModel>();
            SimpleIoc.Default.Register<PlaylistViewModel>();
            SimpleIoc.Default.Register<PlayerViewModel>();
            SimpleIoc.Default.Register<OfflineContentController>();
        }

        public static void Cleanup() {}

        /// <summary>
        /// Each read asks the container, which returns its single cached default instance.
        /// </summary>
        public OfflineContentController OfflineContentController =>
            SimpleIoc.Default.GetInstance<OfflineContentController>();
    }
}
