/*
 * Names five database kinds as constants, SqlServer 1 through SQLite 5.
 */
namespace TelteLin.Models
{
    public enum DbConnetEnum
    {
        SqlServer = 1,
        MySql = 2,
        Oracle = 3,
        PostgreSQL = 4,
        SQLite = 5
    }
}
