/*
 * Declares the one WCF operation: a string in, a list of Bookdetails out.
 */
namespace serviceGetBookISBN
{
    using System.Collections.Generic;
    using System.ServiceModel;

    [ServiceContract]
    public interface IGetBookByISBN
    {
        [OperationContract]
        List<Bookdetails> GetbookISBNno(string Isbnno);

    }
}
