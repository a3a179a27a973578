/*
 * Reads user and property rows from the SQLite database named by the "Accomodation" connection
 * string. Each public method hands SQL with numbered placeholders to Query and gets back a filled
 * DataTable; callers set the public fields before passing the instance in.
 */
using System.Configuration;
using System.Data;
using Mono.Data.Sqlite;

public class AccomodationProperty
{
    public string username;
    public string password;
    public string email;

    private DataTable Query(string sql, params object[] values)
    {
        using (SqliteConnection con = new SqliteConnection(ConfigurationManager.ConnectionStrings["Accomodation"].ConnectionString))
        {
            SqliteCommand cmd = new SqliteCommand(sql, con);
            // Arguments bind by position as @p0, @p1 and so on, so the SQL's placeholder numbers
            // must follow argument order.
            for (int i = 0; i < values.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            }
            DataTable dt = new DataTable();
            new SqliteDataAdapter(cmd).Fill(dt);
            return dt;
        }
    }

    public DataTable UserLoginData(AccomodationProperty AP)
    {
        return Query("SELECT * FROM users WHERE username = @p0 AND password = @p1", AP.username, AP.password);
    }

    public bool CheckUserStatus(AccomodationProperty AP)
    {
        // False both for wrong credentials and for a blocked user.
        return Query("SELECT userid FROM users WHERE username = @p0 AND password = @p1 AND status <> 'blocked'", AP.username, AP.password).Rows.Count > 0;
    }

    public DataTable CheckEmail(AccomodationProperty AP)
    {
        return Query("SELECT * FROM users WHERE email_id = @p0", AP.email);
    }

    public DataTable GetTopAgents()
    {
        // The LEFT JOIN keeps sellers with no listings, counted as 0.
        return Query("SELECT u.username, COUNT(p.property_id) AS properties FROM users u LEFT JOIN property p ON p.userid = u.userid"
            + " WHERE u.user_role = 'seller' GROUP BY u.userid ORDER BY properties DESC LIMIT 5");
    }

    public DataTable GetTopProperties()
    {
        // Takes the five highest property_id values.
        return Query("SELECT title, city, price FROM property ORDER BY property_id DESC LIMIT 5");
    }
}
