/*
 * Typed data set for four tables, each built by the generic Table base from "name:type" column
 * specs and paired with a row class. Each table's NewRowFromBuilder override makes rows of its own
 * row class, which is what lets the indexer cast Rows to that class. Row properties read columns
 * by name. ExtractTableAdapter fills the Extract table with the rows of one PMID from a SQL Server
 * connection.
 */
using System;
using System.Data;

namespace BTermServices
{
    /// <summary>
    /// Typed data set of the text explorer's tables: the columns TextExplorerModelHelper reads.
    /// </summary>
    public partial class DataSet1 : DataSet
    {
        /// <summary>
        /// TRow must be the row class that the derived table's NewRowFromBuilder creates; otherwise
        /// the indexer's cast fails.
        /// </summary>
        public abstract class Table<TRow> : TypedTableBase<TRow> where TRow : DataRow
        {
            /// <summary>
            /// Each spec is split at ':', where "int" maps to int, "double" to double and anything
            /// else to string. For example, "Wgh:double" adds a double column Wgh. A spec without a
            /// colon throws IndexOutOfRangeException at parts[1].
            /// </summary>
            protected Table(string name, params string[] columns)
            {
                TableName = name;
                foreach (var column in columns)
                {
                    var parts = column.Split(':');
                    Columns.Add(parts[0], parts[1] == "int" ? typeof(int) : parts[1] == "double" ? typeof(double) : typeof(string));
                }
            }

            /// <summary>
            /// Indexes Rows and casts the row; an index out of range throws.
            /// </summary>
            public TRow this[int index] { get { return (TRow)Rows[index]; } }

            /// <summary>
            /// Tells DataTable which row class this table holds.
            /// </summary>
            protected override Type GetRowType() { return typeof(TRow); }
        }

        public class ExtractDataTable : Table<ExtractRow>
        {
            public ExtractDataTable() : base("Extract", "PMID:int", "Title:string", "Abstract:string") { }
            /// <summary>
            /// Makes rows created by NewRow or by an adapter's Fill into ExtractRow instances.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ExtractRow(builder); }
        }

        public class ExtractRow : DataRow
        {
            internal ExtractRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// The getters cast the stored value, and a DBNull value throws InvalidCastException,
            /// so callers check IsTitleNull or IsAbstractNull first; PMID has no such check.
            /// </summary>
            public int PMID { get { return (int)this["PMID"]; } }
            public string Title { get { return (string)this["Title"]; } }
            public string Abstract { get { return (string)this["Abstract"]; } }
            public bool IsTitleNull() { return IsNull("Title"); }
            public bool IsAbstractNull() { return IsNull("Abstract"); }
        }

        public class VocabularyDataTable : Table<VocabularyRow>
        {
            public VocabularyDataTable() : base("Vocabulary", "VID:int", "Word:string") { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new VocabularyRow(builder); }
        }

        public class VocabularyRow : DataRow
        {
            internal VocabularyRow(DataRowBuilder builder) : base(builder) { }
            public int VID { get { return (int)this["VID"]; } }
            public string Word { get { return (string)this["Word"]; } }
        }

        public class VocabularyWeightedDataTable : Table<VocabularyWeightedRow>
        {
            public VocabularyWeightedDataTable() : base("VocabularyWeighted", "VID:int", "Word:string", "Wgh:double") { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new VocabularyWeightedRow(builder); }
        }

        public class VocabularyWeightedRow : DataRow
        {
            internal VocabularyWeightedRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// Exposes only Word and Wgh; the table's VID column is reachable only through the
            /// indexer by name.
            /// </summary>
            public string Word { get { return (string)this["Word"]; } }
            public double Wgh { get { return (double)this["Wgh"]; } }
        }

        public class ExtractWeightedDataTable : Table<ExtractWeightedRow>
        {
            public ExtractWeightedDataTable() : base("ExtractWeighted", "PMID:int", "WGH:double") { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ExtractWeightedRow(builder); }
        }

        public class ExtractWeightedRow : DataRow
        {
            internal ExtractWeightedRow(DataRowBuilder builder) : base(builder) { }
            public int PMID { get { return (int)this["PMID"]; } }
            public double WGH { get { return (double)this["WGH"]; } }
        }
    }
}

namespace BTermServices.DataSet1TableAdapters
{
    /// <summary>
    /// Fills the Extract table of one document, as the helper's own query does.
    /// </summary>
    public class ExtractTableAdapter
    {
        public int Fill(DataSet1.ExtractDataTable table, System.Data.SqlClient.SqlConnection connection, int pmid)
        {
            // pmid is bound as a parameter, and the columns of SELECT * are matched to the table's
            // columns by name.
            var command = new System.Data.SqlClient.SqlCommand("SELECT * FROM Extract WHERE PMID=@pmid", connection);
            command.Parameters.AddWithValue("@pmid", pmid);
            // SqlDataAdapter.Fill opens the connection if it is closed and closes it again. It
            // returns the number of rows added, which is 0 when no row has that PMID.
            return new System.Data.SqlClient.SqlDataAdapter(command).Fill(table);
        }
    }
}
