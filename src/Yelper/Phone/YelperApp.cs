/*
 * Holds the phone client's shared state: an OData client context for the Yelper data service,
 * three collections for the public timeline, the user's timeline and the user's mentions, the
 * pivot items shown in the UI, and the current credentials and login status. Credentials are
 * checked with a separate HTTP request. On success they are stored, LoginStatus becomes LoggedIn,
 * both private feeds load, and their pivot items are inserted on the UI thread. Each data-service
 * request gets a Basic Authorization header built from the stored credentials. Posting a yelp adds
 * it to the context, saves it asynchronously and reports back through AddYelpCompleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Services.Client;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Yelper.API;

namespace Yelper.Phone
{
    public class YelperApp
    {
        private const string API_LOCATION = "http://api.microblog.example/YelperDataService.svc/";
        /// <summary>
        /// Shared by the three collections and by AddYelpAsync; its SendingRequest hook adds the
        /// credentials to every request.
        /// </summary>
        private YelperEntities context = new YelperEntities(
            new Uri(API_LOCATION, UriKind.Absolute));
        /// <summary>
        /// Holds only the public timeline item at first; the my-timeline and mentions items are
        /// inserted after a successful check and removed after a failed one or on logout.
        /// </summary>
        private ObservableCollection<PivotItem> pivotItems = new ObservableCollection<PivotItem>();

        public YelperApp()
        {
            LoginStatus = LoginStatus.LoggedOut;
            context.SendingRequest += new EventHandler<System.Data.Services.Client.SendingRequestEventArgs>(context_SendingRequest);
            
            // Each collection is built on the context, so the entities it loads are tracked by
            // that context.
            PublicTimeline = new System.Data.Services.Client.DataServiceCollection<Yelp>(context);
            MyTimeline = new System.Data.Services.Client.DataServiceCollection<Yelp>(context);
            MyMentions = new System.Data.Services.Client.DataServiceCollection<Yelp>(context);

            PublicTimeline.LoadCompleted += new EventHandler<System.Data.Services.Client.LoadCompletedEventArgs>(PublicTimeline_LoadCompleted);
            MyTimeline.LoadCompleted += new EventHandler<System.Data.Services.Client.LoadCompletedEventArgs>(MyTimeline_LoadCompleted);
            MyMentions.LoadCompleted += new EventHandler<System.Data.Services.Client.LoadCompletedEventArgs>(MyMentions_LoadCompleted);

            // Must run before the Add below, because it assigns publicTimelinePivotItem.
            CreatePivotItems();
            pivotItems.Add(publicTimelinePivotItem);

            // Only reads remembered credentials; it neither checks them nor changes LoginStatus,
            // so CheckCurrentCredentialsAsync must be called to log in.
            LoadCredentials();
        }

        private void CreatePivotItems() {
            publicTimelinePivotItem = new PivotItem();
            publicTimelinePivotItem.Header = "public timeline";
            publicTimelinePivotItem.Content = new PublicTimelineControl();
            publicTimelinePivotItem.DataContext = this;
            mentionsPivotItem = new PivotItem();
            mentionsPivotItem.Header = "mentions";
            mentionsPivotItem.Content = new MentionsControl();
            mentionsPivotItem.DataContext = this;
            myTimelinePivotItem = new PivotItem();
            myTimelinePivotItem.Header = "my timeline";
            myTimelinePivotItem.Content = new MyTimelineControl();
            myTimelinePivotItem.DataContext = this;
        }

        private void context_SendingRequest(object sender, System.Data.Services.Client.SendingRequestEventArgs e) {
            // Runs for every context request. For user "u" and password "p" the header is "Basic
            // dTpw". Before login, both parts are null and only the colon is encoded.
            e.RequestHeaders["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Username + ":" + password));
        }

        public YelperEntities Context {
            get { return context; }
        }

        /// <summary>
        /// Busy flags drop repeat calls while a load or save is pending; each flag is cleared only
        /// by its own completion callback.
        /// </summary>
        bool isLoadingMyTimeline = false;
        bool isLoadingMyMentions = false;
        bool isLoadingPublicTimeline = false;
        bool isSaving = false;

        public void LoadPublicTimelineAsync() {
            if (!isLoadingPublicTimeline) {
                isLoadingPublicTimeline = true;
                // Asks for the 30 newest yelps with each author's User expanded; the relative URI
                // resolves against the context's base address.
                PublicTimeline.LoadAsync(new Uri("/Yelps?$orderby=YelpDate desc&$expand=User&$top=30", UriKind.Relative));
            }
        }

        void PublicTimeline_LoadCompleted(object sender, System.Data.Services.Client.LoadCompletedEventArgs e) {
            // Clears the flag whether the load succeeded or failed; e.Error is not inspected.
            isLoadingPublicTimeline = false;
        }

        public void LoadMyTimelineAsync() {
            if (!isLoadingMyTimeline) {
                isLoadingMyTimeline = true;
                // Same query shape as the public timeline, sent with the Authorization header from
                // context_SendingRequest.
                MyTimeline.LoadAsync(new Uri("/MyTimeline?$orderby=YelpDate desc&$expand=User&$top=30", UriKind.Relative));
            }
        }

        void MyTimeline_LoadCompleted(object sender, System.Data.Services.Client.LoadCompletedEventArgs e) {
            isLoadingMyTimeline = false;
        }

        public void LoadMyMentionsAsync() {
            if (!isLoadingMyMentions) {
                isLoadingMyMentions = true;
                MyMentions.LoadAsync(new Uri("/MyMentions?$orderby=YelpDate desc&$expand=User&$top=30", UriKind.Relative));
            }
        }

        void MyMentions_LoadCompleted(object sender, System.Data.Services.Client.LoadCompletedEventArgs e) {
            isLoadingMyMentions = false;
        }

        public void CheckCredentialsAsync(string username, string password) {
            HttpWebRequest rq;
            try {
                // $top=0 asks for no rows, so the result used is just the response status under
                // these credentials.
                rq = WebRequest.CreateHttp(API_LOCATION + "MyTimeline?$top=0");
                rq.Credentials = new NetworkCredential(username, password);
                // The callback runs off the UI thread. The stored credentials change only after an
                // OK response, so a failed check keeps the earlier ones.
                rq.BeginGetResponse(result => {
                    try {
                        var request = (HttpWebRequest) result.AsyncState;
                        // EndGetResponse throws a WebException for error statuses such as 401, and
                        // the catch below turns it into a failure.
                        using var response = (HttpWebResponse) request.EndGetResponse(result);
                        if (response.StatusCode == HttpStatusCode.OK) {
                            Username = username;
                            this.password = password;
                            OnCheckCredentialsCompleted(null);
                        } else  {
                            // Each failure is reported as a bare Exception, so subscribers never
                            // see the underlying cause.
                            OnCheckCredentialsCompleted(new Exception());
                        }
                    }
                    catch (Exception) {
                        OnCheckCredentialsCompleted(new Exception());
                    }
                }, rq);
            }
            catch {
                // If creating or starting the request fails, the failure is reported synchronously
                // on the caller's thread.
                OnCheckCredentialsCompleted(new Exception());
            }
        }

        public void Logout() {
            // Pivot items are bound to the UI, so they are changed through the dispatcher; the
            // removal may run after the credentials and status below have already changed.
            Deployment.Current.Dispatcher.BeginInvoke(() => {
                pivotItems.Remove(myTimelinePivotItem);
                pivotItems.Remove(mentionsPivotItem);
            });
            // Also erases the remembered and temporary credentials held by SettingsFacade.
            ClearCredentials();
            LoginStatus = LoginStatus.LoggedOut;
        }

        /// <summary>
        /// Usually called from the response callback, so LoginStatusChanged subscribers and the
        /// loads below run off the UI thread.
        /// </summary>
        protected virtual void OnCheckCredentialsCompleted(Exception e) {
            if (e == null) {
                LoginStatus = LoginStatus.LoggedIn;
                // Username and password were stored before this call, so these loads carry the new
                // credentials.
                LoadMyTimelineAsync();
                LoadMyMentionsAsync();
            } else {
                LoginStatus = LoginStatus.LoggedOut;
            }

            //update pivot items
            try {
                Deployment.Current.Dispatcher.BeginInvoke(() => {
                    if (e == null) {
                        // Contains stops duplicate inserts when credentials are checked again;
                        // indexes 1 and 2 give the order public timeline, my timeline, mentions.
                        if (!pivotItems.Contains(myTimelinePivotItem))
                            pivotItems.Insert(1, myTimelinePivotItem);
                        if (!pivotItems.Contains(mentionsPivotItem))
                            pivotItems.Insert(2, mentionsPivotItem);
                    } else {
                        pivotItems.Remove(myTimelinePivotItem);
                        pivotItems.Remove(mentionsPivotItem);
                    }
                });

                // The sender is null rather than this. The empty catch below swallows any
                // exception a handler throws.
                var handler = CheckCredentialsCompleted;
                if (handler != null)
                    handler(null, new AsyncCompletedEventArgs(e, false, null));
            } catch {
            }
        }

        public event EventHandler<AsyncCompletedEventArgs> CheckCredentialsCompleted;
        public event EventHandler<AsyncCompletedEventArgs> AddYelpCompleted;
        public event EventHandler<EventArgs<LoginStatus>> LoginStatusChanged;

        LoginStatus loginStatus;
        public LoginStatus LoginStatus {
            get { return loginStatus; }
            set {
                // Only a real change raises LoginStatusChanged; setting the same status twice
                // raises nothing.
                if (loginStatus != value) {
                    loginStatus = value;
                    OnLoginStatusChanged(value);
                }
            }
        }

        protected virtual void OnLoginStatusChanged(LoginStatus newStatus) {
            var handler = LoginStatusChanged;
            if (handler != null) 
                handler(this, new EventArgs<LoginStatus>(newStatus));
        }
        
        /// <summary>
        /// Restores the temporary credential copies from SettingsFacade, which are kept apart from
        /// the remembered Username and Password that LoadCredentials reads.
        /// </summary>
        public void Load() {
            SelectedUser = SettingsFacade.SelectedUser;
            SelectedYelp = SettingsFacade.SelectedYelp;

            Username = SettingsFacade.UsernameTemp;
            password = SettingsFacade.PasswordTemp;
        }

        /// <summary>
        /// Writes the selection and the current credentials to the temporary settings, whether or
        /// not the user chose to be remembered.
        /// </summary>
        public void Save() {
            SettingsFacade.SelectedUser = SelectedUser;
            SettingsFacade.SelectedYelp = SelectedYelp;

            SettingsFacade.PasswordTemp = password;
            SettingsFacade.UsernameTemp = Username;

            SettingsFacade.Save();
        }

        public string Username {
            get;
            private set;
        }

        string password;

        public void ClearCredentials() {
            Username = null;
            password = null;
            SettingsFacade.ClearCredentials();
        }

        /// <summary>
        /// Writes the remembered credentials; Login calls this only when its remember-me box is
        /// checked.
        /// </summary>
        public void SaveCredentials() {
            SettingsFacade.Password = password;
            SettingsFacade.Username = Username;
            SettingsFacade.Save();
        }

        public void LoadCredentials() {
            Username = SettingsFacade.Username;
            password = SettingsFacade.Password;
        }

        public DataServiceCollection<Yelp> MyMentions {
            get;
            private set;
        }

        public DataServiceCollection<Yelp> MyTimeline {
            get;
            private set;
        }

        public DataServiceCollection<Yelp> PublicTimeline {
            get;
            private set;
        }

        public Yelp SelectedYelp {
            get;
            set;
        }

        public User SelectedUser {
            get;
            set;
        }

        /// <summary>
        /// Both parts must be non-empty; if either is missing, CheckCurrentCredentialsAsync does
        /// nothing.
        /// </summary>
        public bool HasCredentials {
            get {
                return !String.IsNullOrEmpty(Username) && !String.IsNullOrEmpty(password);
            }
        }

        internal void CheckCurrentCredentialsAsync() {
            // Without stored credentials nothing is sent and CheckCredentialsCompleted is not
            // raised.
            if (!HasCredentials) return;

            this.CheckCredentialsAsync(Username, password);
        }

        public ObservableCollection<PivotItem> PivotItems {
            get {
                return pivotItems;
            }
        }

        PivotItem publicTimelinePivotItem;
        PivotItem mentionsPivotItem;
        PivotItem myTimelinePivotItem;

        public void AddYelpAsync(Yelp yelp) {
            if (!isSaving) {
                isSaving = true;
                // Queues an insert into the Yelps set; a call made while a save is pending is
                // dropped and raises no event.
                context.AddObject("Yelps", yelp);

                // The yelp is passed as async state so the callback can detach it if the save
                // fails.
                YelperStatic.App.Context.BeginSaveChanges(AddYelpAsyncCallback, yelp);
            }
        }

        void AddYelpAsyncCallback(IAsyncResult result) {
            try {
                YelperStatic.App.Context.EndSaveChanges(result);
                OnAddYelpCompleted(null);
            } catch (Exception e) {
                // Detaching the failed yelp stops it from being sent again with the next save.
                context.Detach(result.AsyncState);
                OnAddYelpCompleted(e);
            }
            // Cleared only after the event handlers return, so a handler that posts again at once
            // is ignored.
            isSaving = false;
        }

        protected virtual void OnAddYelpCompleted(Exception e) {
            var handler = AddYelpCompleted;
            if (handler != null) {
                handler(null, new AsyncCompletedEventArgs(e, false, null));
            }
        }
    }
}
