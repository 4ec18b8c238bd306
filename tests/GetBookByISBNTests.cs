using System.ServiceModel;
using serviceGetBookISBN;
using Xunit;

// Job 1 through the service as run.sh hosts it, with a WCF client; the books are the stand-in's catalogue.
public class GetBookByISBNTests
{
    [Fact]
    public void LooksABookUpByIsbn()
    {
        var client = new ChannelFactory<IGetBookByISBN>(new BasicHttpBinding(), "http://127.0.0.1:8080/GetBookByISBN.svc").CreateChannel();

        var book = Assert.Single(client.GetbookISBNno("9780201616224"));
        Assert.Equal(new[] { "9780201616224", "The Pragmatic Programmer", "Andrew Hunt", "Computers", "Addison-Wesley Professional", "1999-10-20" },
            new[] { book.Isbnno, book.Booktitle, book.Bookauther, book.Category, book.Publisher, book.Publisherdate });

        // A second lookup returns only its own book; a missing category and publisher become "".
        var bare = Assert.Single(client.GetbookISBNno("9780201633610"));
        Assert.Equal(new[] { "Design Patterns", "", "" }, new[] { bare.Booktitle, bare.Category, bare.Publisher });

        Assert.ThrowsAny<FaultException>(() => client.GetbookISBNno("0000000000000"));
    }
}
