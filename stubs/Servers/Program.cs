// Starts this project's stand-ins for its outside servers, on 127.0.0.1: the Google Books API on port 5080
// (BooksApi.cs) and SQL Server on port 14330 (Tds.cs), which hands on to MariaDB on port 3307.
await Task.WhenAll(BooksApi.Run(5080, Path.Combine(AppContext.BaseDirectory, "catalogue.json")), Tds.Run(14330, 3307));
