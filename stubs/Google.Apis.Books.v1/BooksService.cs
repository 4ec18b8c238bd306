// Stand-in for the Google Books API client library (Google.Apis.Books.v1), which NuGet does not serve here.
// Only what serviceGetBookISBN calls, written from its callers; Google.Apis does the HTTP and the JSON.
using System.Collections.Generic;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Books.v1
{
    public class BooksService : BaseClientService
    {
        public BooksService(Initializer initializer) : base(initializer) { Volumes = new VolumesResource(this); }

        public VolumesResource Volumes { get; }
        public override string Name => "books";
        public override string BaseUri => BaseUriOverride ?? "https://www.googleapis.com/books/v1/";
        public override string BasePath => "books/v1/";
        public override IList<string> Features => new string[0];
    }

    public class VolumesResource
    {
        readonly IClientService service;

        public VolumesResource(IClientService service) { this.service = service; }

        public ListRequest List(string q) => new ListRequest(service, q);

        /// <summary>
        /// Q is the only request parameter here; the library's ListRequest also has optional ones
        /// such as MaxResults and StartIndex, set as properties.
        /// </summary>
        public class ListRequest : ClientServiceRequest<Data.Volumes>
        {
            public ListRequest(IClientService service, string q) : base(service) { Q = q; InitParameters(); }

            [RequestParameter("q", RequestParameterType.Query)]
            public string Q { get; }
            public override string MethodName => "list";
            public override string HttpMethod => "GET";
            public override string RestPath => "volumes";

            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("q", new Parameter { Name = "q", IsRequired = true, ParameterType = "query" });
            }
        }
    }
}

namespace Google.Apis.Books.v1.Data
{
    /// <summary>
    /// Only items is mapped here; the library's Volumes also carries Kind and TotalItems.
    /// </summary>
    public class Volumes
    {
        [JsonProperty("items")]
        public IList<Volume> Items { get; set; }
    }

    public class Volume
    {
        [JsonProperty("volumeInfo")]
        public VolumeInfoData VolumeInfo { get; set; }

        public class VolumeInfoData
        {
            [JsonProperty("title")] public string Title { get; set; }
            [JsonProperty("authors")] public IList<string> Authors { get; set; }
            [JsonProperty("categories")] public IList<string> Categories { get; set; }
            [JsonProperty("publisher")] public string Publisher { get; set; }
            [JsonProperty("publishedDate")] public string PublishedDate { get; set; }
        }
    }
}
