/*
 * Stamps and checks file tokens with a SHA-256 hash over one byte buffer. The buffer holds the
 * destination service, the client, the request and expiry ticks, the request id and the file
 * content. Sign stores that hash in Signature. Verify rebuilds the same buffer and throws
 * AuthenticationException on a mismatch, so both calls need the same AuthInfo, content and field
 * values.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.AuthenticationService.Contract
{
	[DataContract]
	public class FileAuthTokenData
	{
		/// <summary>
		/// One hash instance is shared by every token, so each ComputeHash call runs under _lock.
		/// </summary>
		private static readonly HashAlgorithm _sha256 = SHA256.Create();
		private static readonly object _lock = new object();

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual DateTime RequestDate { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual DateTime ExpirationDate { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual Guid RequestId { get; set; }
		
		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual byte[] Signature { get; set; }

		public void Sign(AuthInfo authInfo, byte[] content)
		{
			byte[] data = GetSigningData(authInfo, content);
			lock (_lock)
			{
				Signature = _sha256.ComputeHash(data);
			}
		}

		public void Verify(AuthInfo authInfo, byte[] content)
		{
			byte[] data = GetSigningData(authInfo, content);
			byte[] hash;
			lock (_lock)
			{
				hash = _sha256.ComputeHash(data);
			}

			if (!StreamHelper.EqualBytesLongUnrolled(Signature, hash))
			{
				throw new AuthenticationException("Signature does not match");
			}
		}

		/// <summary>
		/// Layout example: destination "ab" and client "c" give 2+1+32+content bytes, with ticks at
		/// offsets 3 and 11, the Guid at 19 and the content from 35.
		/// </summary>
		unsafe private byte[] GetSigningData(AuthInfo authInfo, byte[] content)
		{
            // A null DestinationService or Client throws when its Length is read below.
            fixed (char* destServicePtr = authInfo.DestinationService)
            fixed (char* clientPtr = authInfo.Client)
            {
            	int destServiceByteCount = System.Text.Encoding.ASCII.GetByteCount(destServicePtr, authInfo.DestinationService.Length);
				int clientByteCount = System.Text.Encoding.ASCII.GetByteCount(clientPtr, authInfo.Client.Length);
				byte[] data = new byte[destServiceByteCount + clientByteCount + 32 + content.Length]; // 32 - 8*2 (Ticks) + 16 (Guid)
				fixed (byte* pfix = data)
				{
					System.Text.Encoding.ASCII.GetBytes(destServicePtr, authInfo.DestinationService.Length, pfix,
						destServiceByteCount);
					int offset = destServiceByteCount;

					System.Text.Encoding.ASCII.GetBytes(clientPtr, authInfo.Client.Length, pfix + offset, clientByteCount);
					// After the two names, the ticks and the Guid are written straight into the
					// buffer in the machine's byte order.
					offset += clientByteCount;

					*(long*) (pfix + offset) = RequestDate.Ticks;
					offset += 8;
					*(long*) (pfix + offset) = ExpirationDate.Ticks;
					offset += 8;
					*(Guid*) (pfix + offset) = RequestId;
					offset += 16;

					Buffer.BlockCopy(content, 0, data, offset, content.Length);
				}

				return data;
            }
		}
	}
}
