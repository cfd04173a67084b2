using System.IO;
using System.Xml;

namespace RentaZo.CP.Server
{
    /// <summary>
    /// Miscellaneous stuff related to filter configuration handling.
    /// </summary>
    public static class FilterConfigParser
    {
        public const string Tag_ExportRoot = "RentaZoResource";

        public static string GetFilterConfigType(string importSettingsXML)
        {
            if (importSettingsXML == null)
                return null;

            try
            {
                Stream settingsStr = new MemoryStream();
                using (StreamWriter sw = new StreamWriter(settingsStr))
                {
                    sw.Write(importSettingsXML);
                    sw.Flush();
                    settingsStr.Seek(0, SeekOrigin.Begin);
                    SetPositionAfterHeaderInStream(settingsStr, Tag_ExportRoot, isClosedWithNewLine: true, throwIfHeaderNotFound: false);
                    using (StreamReader sreader = new StreamReader(settingsStr))
                    {
                        importSettingsXML = sreader.ReadToEnd();
                    }
                }
            }
            catch (XmlException)
            {
                return null;
            }


            using (XmlTextReader xr = new XmlTextReader(new StringReader(importSettingsXML)))
            {
                if (!xr.IsStartElement("RentaZoFilterConfiguration"))
                    return null;
                string filterName = xr.GetAttribute("filtername");
                if (filterName == null)
                    return null;
                string configName = xr.GetAttribute("name");

                return configName == null ? filterName : filterName + " - " + configName;
            }
        }

        /// <summary>
        /// Sets the internal state so the character pointer of the Stream will be right after the root element end tag.
        /// </summary>
        public static void SetPositionAfterHeaderInStream(Stream stream, string headerCloseTagName, bool isClosedWithNewLine,
            bool throwIfHeaderNotFound)
        {
            stream.Position = 0;

            byte[] tmpBuf = new byte[500];

            // Strategy: Read the stream in 500-byte chunks. At the beginning of the stream, find the encoding declaration.
            // Check if we have a close tag for the root element. If not, we find the element close tag, and store the number
            // of bytes we've read through the element's closing tag. After that, read chunks until we find a \n (= 010), or the
            // stream is empty (this means the huge XML config is not valid). Then move the stream position to the end of
            // the close /header. 

            int readBytes, skip;

            string headersClosingTag = "</" + headerCloseTagName + ">";

            int indexOfHeaderEnd = -1;
            int foundBytesCount = 0;
            bool isClosingTagFound = false;

            // get one chunk
            int chunkSize = stream.Read(tmpBuf, 0, 500);
            // chunkSize now contains the count of read bytes.

            // first we find out the encoding, then we search for the close tag
            if (chunkSize < 3)
                throw new XmlException("Invalid data file (file too small)");
            byte[] tagCloseBytes;
            bool isUnicodeEncoded = false;
            if (tmpBuf[0] == 0xFF && tmpBuf[1] == 0xFE)
            {
                tagCloseBytes = System.Text.Encoding.Unicode.GetBytes(headersClosingTag);
                isUnicodeEncoded = true;
            }
            else if (tmpBuf[0] == 0xEF && tmpBuf[1] == 0xBB && tmpBuf[2] == 0xBF)
                tagCloseBytes = System.Text.Encoding.UTF8.GetBytes(headersClosingTag);
            else
                tagCloseBytes = System.Text.Encoding.ASCII.GetBytes(headersClosingTag);

            // read chunks, seek it's close tag
            while (chunkSize >= tagCloseBytes.Length)
            {
                indexOfHeaderEnd = findBytes(tmpBuf, chunkSize, tagCloseBytes);
                if (indexOfHeaderEnd != -1)
                {
                    isClosingTagFound = true;
                    foundBytesCount += indexOfHeaderEnd;
                    break;
                }

                // not found, copy the last bytes to the begining (to handle tag end border) and read a new chunk
                skip = tagCloseBytes.Length - 1;
                foundBytesCount += chunkSize - skip;
                System.Array.Copy(tmpBuf, chunkSize - skip, tmpBuf, 0, skip);
                chunkSize = skip;
                readBytes = stream.Read(tmpBuf, chunkSize, 500 - chunkSize);
                chunkSize += readBytes;
            }
            if (!isClosingTagFound)
            {
                if (throwIfHeaderNotFound)
                    throw new XmlException("Header not found.");
                else
                {
                    stream.Position = 0;
                    return;
                }
            }

            stream.Position = foundBytesCount;
            if (isClosedWithNewLine)
            {
                // Read the new line information
                if (isUnicodeEncoded)
                {
                    string eos = "The expected seperator characters not found (ASCII 13, 0, 10, 0)";
                    if (stream.Length < foundBytesCount + 4)
                        throw new XmlException(eos);
                    stream.Read(tmpBuf, 0, 4);
                    if (tmpBuf[0] != 13 || tmpBuf[1] != 0 || tmpBuf[2] != 10 || tmpBuf[3] != 0)
                        throw new XmlException(eos);
                }
                else
                {
                    string eos = "The expected seperator characters not found (ASCII 13, 10)";
                    if (stream.Length < foundBytesCount + 2)
                        throw new XmlException(eos);
                    stream.Read(tmpBuf, 0, 2);
                    if (tmpBuf[0] != 13 || tmpBuf[1] != 10)
                    {
                        if (tmpBuf[0] == 10)
                        {
                            stream.Position -= 1;
                            return;
                        }
                        throw new XmlException(eos);
                    }
                }
            }
        }

        /// <returns>-1 if not found, else the buf pointer (index in the buf array!) right after the find string</returns>
        private static int findBytes(byte[] buf, int sourceLen, byte[] dataToFind)
        {
            const int notFound = -1;
            if (sourceLen < dataToFind.Length)
                return notFound;
            int pos = 0;
            int dataLen = dataToFind.Length;
            // we can skip some hard comparison for the last letters
            while (sourceLen > pos + dataToFind.Length - 1)
            {
                int i;
                for (i = 0; i < dataLen; i++)
                {
                    if (buf[pos + i] != dataToFind[i])
                        break;
                }
                if (i == dataLen)
                    return pos + i;
                pos++;
            }
            return notFound;
        }
    }
}
