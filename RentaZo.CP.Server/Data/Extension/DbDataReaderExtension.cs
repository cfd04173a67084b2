/*
 * Reads the fields of a saved connection from the current row of a data reader and turns raw
 * column values into the types the management interface uses. Each reader looks its column up by
 * name, so column order in the query does not matter, but each column must be in the result.
 * Optional columns give null when NULL. Target languages are split from a comma-separated string.
 * Parameters, rules and import settings are deserialized from XML, the parameters after
 * decryption.
 */
using System;
using System.Data.Common;
using RentaZo.CP.Common;
using RentaZo.CP.Common.MgtInterface;

namespace RentaZo.CP.Server.Data.Extension
{
    internal static class DbDataReaderExtension
    {
        #region const string

        /// <summary>
        /// Column names the readers below look up; a renamed column in the schema must be renamed
        /// here too.
        /// </summary>
        private const string guidColumnName = "Guid";
        private const string nameColumnName = "Name";
        private const string descriptionColumnName = "Description";
        private const string updateMethodColumnName = "UpdateMethod";
        private const string connectorIdColumnName = "ConnectorId";
        private const string authIdColumnName = "AuthId";
        private const string sourceLangCodeColumnName = "SourceLangCode";
        private const string targetLangCodesColumnName = "TargetLangCodes";
        private const string connectionParamsColumnName = "ConnectionParams";
        private const string contentRulesColumnName = "ContentRules";
        private const string importSettingsColumnName = "ImportSettings";

        #endregion

        /// <summary>
        /// Guid, Name and ConnectorId are read without a null check, so every row is expected to
        /// hold a value in these columns.
        /// </summary>
        public static Guid GetConnectionGuid(this DbDataReader rdr)
        {
            int guidOrdinal = rdr.GetOrdinal(guidColumnName);
            return rdr.GetGuid(guidOrdinal);
        }

        public static string GetConnectionName(this DbDataReader rdr)
        {
            int nameOrdinal = rdr.GetOrdinal(nameColumnName);
            return rdr.GetString(nameOrdinal);
        }

        public static string GetConnectionDescription(this DbDataReader rdr)
        {
            int descriptionOrdinal = rdr.GetOrdinal(descriptionColumnName);
            return rdr.IsDBNull(descriptionOrdinal) ? null : rdr.GetString(descriptionOrdinal);
        }

        public static UpdateMethod GetUpdateMethod(this DbDataReader rdr)
        {
            int updateMethodOrdinal = rdr.GetOrdinal(updateMethodColumnName);
            // Only the byte 0 maps to DoNothing; any other value, not just 1, becomes Push.
            return rdr.GetByte(updateMethodOrdinal) == 0 ? UpdateMethod.DoNothing : UpdateMethod.Push;
        }

        public static string GetAuthId(this DbDataReader rdr)
        {
            int authIdOrdinal = rdr.GetOrdinal(authIdColumnName);
            if (!rdr.IsDBNull(authIdOrdinal))
            {
                return rdr.GetString(authIdOrdinal);
            }
            return null;
        }

        public static string GetConnectorId(this DbDataReader rdr)
        {
            int connectorIdOrdinal = rdr.GetOrdinal(connectorIdColumnName);
            return rdr.GetString(connectorIdOrdinal);
        }

        public static string GetSourceLangCode(this DbDataReader rdr)
        {
            int sourceLangCodeOrdinal = rdr.GetOrdinal(sourceLangCodeColumnName);
            if (!rdr.IsDBNull(sourceLangCodeOrdinal))
            {
                return rdr.GetString(sourceLangCodeOrdinal);
            }
            return null;
        }

        /// <summary>
        /// Splits the stored comma-separated list into codes with GetLangs, while
        /// GetTargetLangCodesString returns the same text unsplit.
        /// </summary>
        public static string[] GetTargetLangCodes(this DbDataReader rdr)
        {
            int targetLangCodesOrdinal = rdr.GetOrdinal(targetLangCodesColumnName);
            if (!rdr.IsDBNull(targetLangCodesOrdinal))
            {
                return rdr.GetString(targetLangCodesOrdinal).GetLangs();
            }
            return null;
        }

        public static string GetTargetLangCodesString(this DbDataReader rdr)
        {
            int targetLangCodesOrdinal = rdr.GetOrdinal(targetLangCodesColumnName);
            if (!rdr.IsDBNull(targetLangCodesOrdinal))
            {
                return rdr.GetString(targetLangCodesOrdinal);
            }
            return null;
        }

        /// <summary>
        /// The stored text goes through Decrypt, which leaves text that already begins with the
        /// plain parameter XML root unchanged, so both plain and encrypted rows deserialize.
        /// </summary>
        public static ConnectionParam[] GetConnectionParams(this DbDataReader rdr)
        {
            //Needs decryption...
            int connParamsOrdinal = rdr.GetOrdinal(connectionParamsColumnName);
            if (!rdr.IsDBNull(connParamsOrdinal))
            {
                return XmlSerializationHelper.DeserializeArray<ConnectionParam>(rdr.GetString(connParamsOrdinal).Decrypt());
            }
            return null;
        }

        /// <summary>
        /// ContentRules and ImportSettings are stored as plain XML in ntext columns and are
        /// deserialized without decryption.
        /// </summary>
        public static ContentRules GetContentRules(this DbDataReader rdr)
        {
            int contentRulesOrdinal = rdr.GetOrdinal(contentRulesColumnName);
            if (!rdr.IsDBNull(contentRulesOrdinal))
            {
                return XmlSerializationHelper.DeserializeObject<ContentRules>(rdr.GetString(contentRulesOrdinal));
            }
            return null;
        }

        public static ImportSettings GetImportSettings(this DbDataReader rdr)
        {
            int importSettingsOrdinal = rdr.GetOrdinal(importSettingsColumnName);
            if (!rdr.IsDBNull(importSettingsOrdinal))
            {
                return XmlSerializationHelper.DeserializeObject<ImportSettings>(rdr.GetString(importSettingsOrdinal));
            }
            return null;
        }
    }
}
