/*
 * Carries six text fields for one book and marks them for WCF data contract serialization.
 */
namespace serviceGetBookISBN
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Only members marked [DataMember] are serialized, so the six properties, through their
    /// accessors, form the wire shape.
    /// </summary>
    [DataContract]
    public class Bookdetails
    {
        private string isbnno;        
        private string booktitle;
        private string bookauther;
        private string category;
        private string publisher;
        private string publisherdate;

        /// <summary>
        /// Assigns through the properties and stores each value as given, with no null check or
        /// parsing, so Publisherdate stays text.
        /// </summary>
        public Bookdetails(string _Isbnno,string _booktitle, string _bookauther, string _category, string _publisher, string _publisherdate)
        {
            Isbnno = _Isbnno;
            Booktitle = _booktitle;
            Bookauther = _bookauther;
            Category = _category;
            Publisher = _publisher;
            Publisherdate = _publisherdate;
        }

        /// <summary>
        /// Member names default to the property names, so renaming a property changes its
        /// serialized element name.
        /// </summary>
        [DataMember]
        public string Isbnno
        {
            get { return isbnno; }
            set { isbnno = value; }
        }

        [DataMember]
        public string Booktitle
        {
            get { return booktitle; }
            set { booktitle = value; }
        }

        [DataMember]
        public string Bookauther
        {
            get { return bookauther; }
            set { bookauther = value; }
        }

        [DataMember]
        public string Category
        {
            get { return category; }
            set { category = value; }
        }
        [DataMember]
        public string Publisher
        {
            get { return publisher; }
            set { publisher = value; }
        }
        [DataMember]
        public string Publisherdate
        {
            get { return publisherdate; }
            set { publisherdate = value; }
        }

    }
   
}
