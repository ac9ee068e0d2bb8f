/*
 * Abstraction that hands out database connections and exposes the database file location.
 */
using System.Data;

namespace JewelleryManager.Infrastructure.Database;

public interface IDbConnectionFactory
{
    IDbConnection CreateConnection();
    string DatabasePath { get; }
}
