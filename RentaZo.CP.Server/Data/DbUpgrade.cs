/*
 * Brings the embedded database schema up to the version this code expects, which is 4. It reads
 * the stored version from the System table. It then runs each numbered step the database has not
 * had yet, in ascending order, inside one transaction on the shared pooled connection. Last, it
 * writes the new version in that same transaction. Any failure rolls back every step and the
 * version write together, so the database stays at its old version and the whole upgrade can run
 * again.
 */
using System;
using System.Data.Common;
using System.Data.SqlServerCe;

namespace RentaZo.CP.Server.Data
{
    internal static class DbUpgrade
    {
        /// <summary>
        /// All commands come from this factory, so they are SQL Server Compact commands, and each
        /// one is bound to the pooled connection by hand.
        /// </summary>
        private static readonly DbProviderFactory providerFactory = SqlCeClientFactory.Instance;

        public static void UpgradeIfNeeded()
        {
            int dbVersion = getDbVersion();
            Bridarix.Utils.Log.Write("DB version: " + dbVersion);
            
            // Each step below needs a matching if block that runs before setDbVersion, and this
            // constant must equal the highest step.
            const int appVersion = 4;

            if (dbVersion < appVersion)
            {
                Bridarix.Utils.Log.Write("Upgrading DB to version: " + appVersion);
                DbTransaction tran = SqlCeConnectionPool.Connection.BeginTransaction();
                try
                {
                    // The checks cascade rather than branch. A database at version 2 skips this
                    // block, runs v3 and v4, and ends at 4. A database at 1 runs all three steps.
                    if (dbVersion < 2)
                    {
                        upgradeTo_v2(tran);
                        dbVersion = 2;
                    }
                    if (dbVersion < 3)
                    {
                        upgradeTo_v3(tran);
                        dbVersion = 3;
                    }
                    if (dbVersion < 4)
                    {
                        upgradeTo_v4(tran);
                        dbVersion = 4;
                    }
                    // Writes appVersion rather than the running dbVersion, so the stored value
                    // matches the constant above.
                    setDbVersion(tran, appVersion);
                    tran.Commit();
                }
                catch (Exception)
                {
                    // Undoes every schema change made so far before rethrowing, so no partial
                    // upgrade is committed.
                    tran.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs outside any transaction. The version is read as a string and parsed, so a missing
        /// row or non-numeric text throws.
        /// </summary>
        private static int getDbVersion()
        {
            DbCommand cmd = providerFactory.CreateCommand();
            cmd.CommandText = "select version from System";
            cmd.Connection = SqlCeConnectionPool.Connection;
            string dbVersionString = (string)cmd.ExecuteScalar();
            return Int32.Parse(dbVersionString);
        }

        private static void setDbVersion(DbTransaction tran, int newVersion)
        {
            string newVersionString = newVersion.ToString();
            Bridarix.Utils.Log.Write("Setting version in DB: " + newVersionString);
            DbCommand cmd = providerFactory.CreateCommand();
            // The version is an int formatted here, so the concatenated SQL reads like 'update
            // System set version = 4'. Every row of System is updated.
            cmd.CommandText = "update System set version = " + newVersionString;
            cmd.Connection = SqlCeConnectionPool.Connection;
            cmd.Transaction = tran;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Turns Log.Details into an ntext column under the same name without losing data. It
        /// copies into a temporary Details2, drops the original, adds it back as ntext, copies
        /// back, then drops the temporary column. Each statement depends on the column the previous
        /// one created or filled. All of them share the upgrade transaction, so a failure midway
        /// also rolls back the copies.
        /// </summary>
        private static void upgradeTo_v2(DbTransaction tran)
        {
            DbCommand cmd = providerFactory.CreateCommand();
            cmd.Connection = SqlCeConnectionPool.Connection;
            cmd.Transaction = tran;

            cmd.CommandText = "alter table Log add Details2 ntext";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "update Log set Details2 = Details";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "alter table Log drop column Details";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "alter table Log add Details ntext";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "update Log set Details = Details2";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "alter table Log drop column Details2";
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// The same copy, drop, re-add as ntext and copy-back sequence as upgradeTo_v2, applied to
        /// Connection.ContentRules, whose XML GetContentRules reads.
        /// </summary>
        private static void upgradeTo_v3(DbTransaction tran)
        {
            DbCommand cmd = providerFactory.CreateCommand();
            cmd.Connection = SqlCeConnectionPool.Connection;
            cmd.Transaction = tran;

            cmd.CommandText = "alter table Connection add ContentRules2 ntext";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "update Connection set ContentRules2 = ContentRules";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "alter table Connection drop column ContentRules";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "alter table Connection add ContentRules ntext";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "update Connection set ContentRules = ContentRules2";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "alter table Connection drop column ContentRules2";
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// The same sequence applied to Connection.ImportSettings, whose XML GetImportSettings
        /// reads.
        /// </summary>
        private static void upgradeTo_v4(DbTransaction tran)
        {
            DbCommand cmd = providerFactory.CreateCommand();
            cmd.Connection = SqlCeConnectionPool.Connection;
            cmd.Transaction = tran;

            cmd.CommandText = "alter table Connection add ImportSettings2 ntext";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "update Connection set ImportSettings2 = ImportSettings";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "alter table Connection drop column ImportSettings";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "alter table Connection add ImportSettings ntext";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "update Connection set ImportSettings = ImportSettings2";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "alter table Connection drop column ImportSettings2";
            cmd.ExecuteNonQuery();
        }
    }
}
