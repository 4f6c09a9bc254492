// Stand-in for the phone's data-service client (System.Data.Services.Client, OData v2 JSON over HTTP) and isolated-storage settings.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace System.Data.Services.Client
{
    public class SendingRequestEventArgs : EventArgs
    {
        public WebHeaderCollection RequestHeaders { get; internal set; }
    }

    public class LoadCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal LoadCompletedEventArgs(Exception error) : base(error, false, null) { }
    }

    public class DataServiceContext
    {
        readonly List<(string EntitySet, object Entity)> added = new();
        readonly Uri serviceRoot;
        public DataServiceContext(Uri serviceRoot) { this.serviceRoot = serviceRoot; }
        public event EventHandler<SendingRequestEventArgs> SendingRequest;

        public void AddObject(string entitySetName, object entity) => added.Add((entitySetName, entity));
        public bool Detach(object entity) => added.RemoveAll(a => a.Entity == entity) > 0;

        public IAsyncResult BeginSaveChanges(AsyncCallback callback, object state)
        {
            var task = Task.Factory.StartNew(_ =>
            {
                foreach (var item in added.ToList())
                {
                    Send(item.EntitySet, "POST", s => new DataContractJsonSerializer(item.Entity.GetType()).WriteObject(s, item.Entity)).Close();
                    added.Remove(item);
                }
            }, state);
            task.ContinueWith(t => callback(t));
            return task;
        }

        /// <summary>
        /// Returns nothing, unlike the real EndSaveChanges, which returns a DataServiceResponse; a
        /// failed POST is rethrown here.
        /// </summary>
        public void EndSaveChanges(IAsyncResult asyncResult) => ((Task)asyncResult).GetAwaiter().GetResult();

        internal WebResponse Send(string relativeUri, string method, Action<Stream> body)
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(serviceRoot, relativeUri.TrimStart('/')));
            request.Method = method;
            request.Accept = "application/json";
            SendingRequest?.Invoke(this, new SendingRequestEventArgs { RequestHeaders = request.Headers });
            if (body != null)
            {
                request.ContentType = "application/json";
                using var stream = request.GetRequestStream();
                body(stream);
            }
            return request.GetResponse();
        }
    }

    public class DataServiceCollection<T> : ObservableCollection<T>
    {
        readonly DataServiceContext context;
        public DataServiceCollection(DataServiceContext context) { this.context = context; }
        public event EventHandler<LoadCompletedEventArgs> LoadCompleted;

        public void LoadAsync(Uri requestUri) => Task.Run(() =>
        {
            var dispatcher = System.Windows.Deployment.Current.Dispatcher;
            try
            {
                using var response = context.Send(requestUri.OriginalString, "GET", null);
                var feed = (Feed)new DataContractJsonSerializer(typeof(Feed)).ReadObject(response.GetResponseStream());
                dispatcher.BeginInvoke(() =>
                {
                    Clear();
                    feed.d.ForEach(Add);
                    LoadCompleted?.Invoke(this, new LoadCompletedEventArgs(null));
                });
            }
            catch (Exception e)
            {
                dispatcher.BeginInvoke(() => LoadCompleted?.Invoke(this, new LoadCompletedEventArgs(e)));
            }
        });

        [DataContract]
        class Feed
        {
            [DataMember] public List<T> d { get; set; }
        }
    }
}

namespace System.IO.IsolatedStorage
{
    public class IsolatedStorageSettings : Dictionary<string, object>
    {
        string file;
        public static IsolatedStorageSettings ApplicationSettings { get; } = new();
        public bool Contains(string key) => ContainsKey(key);

        internal void Open(string folder)
        {
            file = Path.Combine(folder, "ApplicationSettings.xml");
            Clear();
            if (!File.Exists(file)) return;
            foreach (var v in XElement.Load(file).Elements())
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType((string)v.Attribute("type"))).First(t => t != null);
                this[(string)v.Attribute("key")] = new DataContractSerializer(type).ReadObject(v.Elements().First().CreateReader());
            }
        }

        /// <summary>
        /// Writes to the file chosen by Open, so Open must run first, and entries with a null value
        /// are dropped, unlike the phone's settings, which need no setup call.
        /// </summary>
        public void Save() => new XElement("settings", this.Where(kv => kv.Value != null).Select(kv =>
        {
            var value = new XDocument();
            using (var writer = value.CreateWriter()) new DataContractSerializer(kv.Value.GetType()).WriteObject(writer, kv.Value);
            return new XElement("value", new XAttribute("key", kv.Key), new XAttribute("type", kv.Value.GetType().FullName), value.Root);
        })).Save(file);
    }
}
