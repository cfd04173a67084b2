/*
 * Declares the WCF contract for moving a file in pieces. An upload runs BeginChunkedFileUpload,
 * then AddNextFileChunk calls, then EndChunkedFileUpload, all keyed by the guid the first call
 * returned. A download starts with BeginChunkedFileDownload, which also reports the file's name
 * and size, then takes GetNextFileChunk calls and ends with EndChunkedFileDownload.
 */
using System;
using System.ServiceModel;

namespace RentaZo.CP.Common.FileManagerInterface
{
	/// <summary>Moves files between client and server in chunks of 64 KB or less.</summary>
	[ServiceContract(Namespace = Contracts.Namespace)]
	public interface IFileManagerService
	{
		[OperationContract]
		Guid BeginChunkedFileUpload(string fileName, bool isZipped);

		[OperationContract]
		void AddNextFileChunk(Guid fileIdAndSessionId, byte[] fileData);

		[OperationContract]
		void EndChunkedFileUpload(Guid fileIdAndSessionId);

		[OperationContract]
		Guid BeginChunkedFileDownload(Guid fileGuid, bool zip, out string fileName, out int fileSize);

		[OperationContract]
		byte[] GetNextFileChunk(Guid sessionId, int byteCount);

		[OperationContract]
		void EndChunkedFileDownload(Guid sessionId);

		[OperationContract]
		void DeleteFile(Guid fileGuid);
	}
}
