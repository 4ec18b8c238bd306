/*
 * Runs ADOUtility against the BookDb connection, with the SQL written for MariaDB. xUnit builds a
 * new instance for each test, so the constructor recreates the books table empty and redefines the
 * four procedures before every test, and Dispose closes the connection after it. Rows go in
 * through add_book via the Add helper, whose returned int is taken as the procedure's OUT NewId.
 * The tests then read rows by procedure and by SQL text, count affected rows, check IsExist and
 * check how failures surface.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using serviceGetBookISBN;
using Xunit;

// ADOUtility through the SQL Server stand-in, which hands on to MariaDB: the SQL here is MariaDB's.
public class ADOUtilityTests : IDisposable
{
    readonly ADOUtility db = new ADOUtility("BookDb");

    public ADOUtilityTests()
    {
        // Recreating the table drops earlier rows and restarts AUTO_INCREMENT, so counts such as
        // the 3 deleted rows depend only on the current test's inserts.
        db.NonExecuteQueryWithoutParam("CREATE OR REPLACE TABLE books (id INT AUTO_INCREMENT PRIMARY KEY, title VARCHAR(100), copies INT)");
        db.NonExecuteQueryWithoutParam("CREATE OR REPLACE PROCEDURE add_book(IN p_title VARCHAR(100), IN p_copies INT, OUT NewId INT) " +
            "BEGIN INSERT INTO books (title, copies) VALUES (p_title, p_copies); SET NewId = LAST_INSERT_ID(); END");
        db.NonExecuteQueryWithoutParam("CREATE OR REPLACE PROCEDURE books_by_title(IN p_title VARCHAR(100)) SELECT id, title, copies FROM books WHERE title = p_title ORDER BY id");
        db.NonExecuteQueryWithoutParam("CREATE OR REPLACE PROCEDURE book_count(IN p_title VARCHAR(100)) SELECT COUNT(*) FROM books WHERE title = p_title");
        db.NonExecuteQueryWithoutParam("CREATE OR REPLACE PROCEDURE set_copies(IN p_title VARCHAR(100), IN p_copies INT) UPDATE books SET copies = p_copies WHERE title = p_title");
    }

    public void Dispose() => db.Dispose();

    /// <summary>
    /// The third array holds the output parameter, and the int returned is expected to be the NewId
    /// that add_book set.
    /// </summary>
    int Add(string title, int copies) => db.Return_Parameter_NonExecuteQuery("add_book",
        new[] { new SqlParameter("@p_title", title), new SqlParameter("@p_copies", copies) }, new[] { new SqlParameter("@NewId", SqlDbType.Int) });

    static SqlParameter[] Title(string title) => new[] { new SqlParameter("@p_title", title) };

    [Fact]
    public void InsertReturnsTheNewId()
    {
        int first = Add("Clean Code", 2);
        Assert.Equal(first + 1, Add("Refactoring", 1));
    }

    [Fact]
    public void ReadsRowsByProcedureAndByText()
    {
        Add("Clean Code", 2); Add("Refactoring", 1); Add("Clean Code", 3);
        // Assert.Equal compares boxed values, so copies must come back as int: an INT column
        // reaches the client as a 4-byte integer, and a long 2 would not equal an int 2.
        Assert.Equal(new object[] { 2, 3 }, db.GetDataTable("books_by_title", Title("Clean Code")).Rows.Cast<DataRow>().Select(r => r["copies"]));
        Assert.Equal(new object[] { "Clean Code", "Refactoring", "Clean Code" }, db.GetDataTable("SELECT title FROM books ORDER BY id").Rows.Cast<DataRow>().Select(r => r["title"]));

        using (var reader = db.GetDataReader("books_by_title", Title("Refactoring")))
        {
            Assert.True(reader.Read());
            Assert.Equal(1, reader["copies"]);
            Assert.False(reader.Read());
        }
        using (var reader = db.GetDataReaderWithOutParam("SELECT SUM(copies) AS total FROM books"))
        {
            Assert.True(reader.Read());
            // The three copies are 2, 3 and 1, so the total is 6, read as a double.
            Assert.Equal(6.0, reader["total"]);
        }
    }

    [Fact]
    public void WritesReturnTheAffectedRowCount()
    {
        Add("Clean Code", 2); Add("Clean Code", 3); Add("Refactoring", 1);
        // Two rows are titled "Clean Code", so set_copies is expected to report 2 affected rows.
        Assert.Equal(2, db.ExecuteNonQuery("set_copies", new[] { new SqlParameter("@p_title", "Clean Code"), new SqlParameter("@p_copies", 7) }));
        Assert.Equal(1, db.NonExecuteQueryWithParam("UPDATE books SET copies = @copies WHERE title = @title",
            new[] { new SqlParameter("@copies", 9), new SqlParameter("@title", "Refactoring") }));
        Assert.Equal(3, db.NonExecuteQueryWithoutParam("DELETE FROM books"));
    }

    [Fact]
    public void IsExistAnswersByTheFirstColumn()
    {
        Add("Clean Code", 2);
        // book_count returns a count in its only column: 1 is expected to read as true and 0 as
        // false.
        Assert.True(db.IsExist("book_count", Title("Clean Code")));
        Assert.False(db.IsExist("book_count", Title("Missing")));
    }

    [Fact]
    public void UnknownProcedureGivesSqlException()
    {
        // The exception's Number is the error number that MariaDB raised for the unknown
        // procedure.
        Assert.Equal(1305, Assert.Throws<SqlException>(() => db.ExecuteNonQuery("no_such_procedure", new SqlParameter[0])).Number);
    }

    [Fact]
    public void ConnectsByName()
    {
        // The constructor is expected to throw NullReferenceException when the name matches no
        // connection.
        Assert.Throws<NullReferenceException>(() => new ADOUtility("NoSuchConnection"));
        // Another instance's name isn't the one db reconnects by.
        db.Dispose();
        // Using db after Dispose is expected to connect again, so the insert still yields a
        // positive id.
        Assert.True(Add("Clean Code", 2) > 0);
    }
}
