namespace serviceGetBookISBN
{
using Google.Apis.Books.v1;
using Google.Apis.Books.v1.Data;
using Google.Apis.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
    using System.ServiceModel;
    using System.ServiceModel.Activation;

    /// <summary>
    /// The service must be hosted with aspNetCompatibilityEnabled set to true, or activation fails.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class GetBookByISBN : IGetBookByISBN
    {
        /// <summary>
        /// This is an instance field. The service is created per call, so each call returns only
        /// its own book.
        /// </summary>
        List<Bookdetails> books = new List<Bookdetails>();

         private static string API_KEY="YOUR_API_KEY";
        public static BooksService service;
        /// <summary>
        /// One BooksService is shared by all instances and created once, with the key fixed at type
        /// initialisation.
        /// </summary>
        static GetBookByISBN()
        {
            service = new BooksService(
                new BaseClientService.Initializer()
                {
                    ApplicationName = "ISBNBookSearch",
                    BaseUri = System.Configuration.ConfigurationManager.AppSettings["BooksApiBaseUri"],
                    ApiKey = API_KEY
                });
        }

        public List<Bookdetails> GetbookISBNno(string Isbnno)
        {
            // This is a Task. Every .Result below blocks the request thread until the search
            // completes.
            var firstVolume = SearchISBN(Isbnno);

            string categoryName ="";string publisherName=""; 
            // A missing category or publisher becomes an empty string. Title, first author and
            // date are not guarded, so a missing one, or no match at all, throws out of the
            // operation.
            try { categoryName = firstVolume.Result.VolumeInfo.Categories[0].ToString(); } catch { categoryName = ""; }
            try { publisherName = firstVolume.Result.VolumeInfo.Publisher.ToString(); } catch { publisherName = ""; }

            books.Add(new Bookdetails(Isbnno, firstVolume.Result.VolumeInfo.Title.ToString(), firstVolume.Result.VolumeInfo.Authors[0].ToString(), categoryName, publisherName, firstVolume.Result.VolumeInfo.PublishedDate.ToString()));
            return books.ToList();
        }
        /// <summary>
        /// Retrieves the details of the first Google Book volume found on searching with the given parameters
        /// </summary>
        /// <param name="isbn">The search terms as a value of the "q" parameter</param>
        /// <returns>The first volume returned from the API with default filters and ordering</returns>
        public static async Task<Volume> SearchISBN(string isbn)
        {
            Console.WriteLine("Executing a book search request for ISBN: {0} ...", isbn);
            // The ISBN is passed as free-text q, so the first result is whatever the default
            // relevance ordering ranks first, not necessarily an exact ISBN match.
            var request = service.Volumes.List(isbn);

            var result = await request.ExecuteAsync();
            // Returns null when the search finds nothing.
            return result != null && result.Items != null ? result.Items.FirstOrDefault() : null;
        }
    }

}
