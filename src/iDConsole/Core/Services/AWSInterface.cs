/*
 * Wraps Amazon S3 access for Unity coroutines. Each public method starts an SDK call with a
 * callback, then yields one frame at a time until that callback has stored a response or an
 * exception, and finally hands the result to the caller's callback. All calls share one S3 client,
 * built on first use from Cognito identity-pool credentials, and both are cached in static fields.
 * GetOnlinePacks also asks ADBAPI whether the user may use each top-level folder as a pack. The
 * two Get methods can also save the downloaded content through FileIO.
 */
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using iDConsole.Core.Models;
using iDConsole.Core.Helpers;

namespace iDConsole.Core.Services
{
	public static class AWSInterface
	{
		private static string poolId = "YOUR_COGNITO_IDENTITY_POOL_ID";

		// AWS Credentials
		private static RegionEndpoint CognitoRegion = RegionEndpoint.USWest2;
		private static RegionEndpoint S3Region = RegionEndpoint.USWest2;

		// Cache variables
		private static CognitoAWSCredentials _credentials;
		/// <summary>
		/// Built on first access and then reused; Client reads it, so the first S3 call also
		/// creates the credentials.
		/// </summary>
		private static CognitoAWSCredentials Credentials
		{
			get
			{
				if (_credentials == null)
				{
					_credentials = new CognitoAWSCredentials(
						poolId,  // Identity pool ID
						CognitoRegion);
				}
				return _credentials;
			}
		}
		private static IAmazonS3 _s3Client;
		/// <summary>
		/// Created lazily from Credentials and S3Region, and every method here sends its requests
		/// through this one instance.
		/// </summary>
		private static IAmazonS3 Client
		{
			get
			{
				if (_s3Client == null)
				{
					_s3Client = new AmazonS3Client(Credentials, S3Region);
				}
				return _s3Client;
			}
		}

		/// <summary>
		/// Yields the set of pack names the user can access, or null when ADBAPI is not connected.
		/// The Delimiter makes S3 group keys under iD/ into folder-like common prefixes, and each
		/// one becomes a pack name that is checked against ADBAPI.
		/// </summary>
		public static IEnumerator GetOnlinePacks(User user, System.Action<HashSet<string>> callback)
		{
			if(ADBAPI.connected)
			{
				HashSet<string> list = new HashSet<string>();

				string S3Bucket = "velsalix-assets";
				string prefix = "iD/";
				ListObjectsV2Request request = new ListObjectsV2Request()
				{
					BucketName = S3Bucket,
					Prefix = prefix,
					Delimiter = "/"
				};
				ListObjectsV2Response response = null;
				string exception = "";
				Task checks = null;
				Client.ListObjectsV2Async(request, (responseObject) =>
				{
					response = responseObject.Response;
					exception = responseObject.Exception != null ? responseObject.Exception.ToString() : "";

					if (response != null && response.S3Objects != null)
					{
						checks = Task.WhenAll(response.CommonPrefixes.Select(async o =>
						{
							// For a common prefix iD/Pack1/, removing iD/ and then every slash
							// gives Pack1, which is then queried as iD Pack1 or ACA Pack1.
							string pack = o.Replace(prefix, "");
							pack = pack.Replace("/", "");

							// The user decides which ADBAPI query and product-name prefix are
							// used: individuals get a license lookup, and everyone else gets an
							// access lookup.
							if (user.IsIndividual())
							{
								await ADBAPI.GetProductLicense(user.Email, "iD " + pack, (string output) =>
								{
									list.Add(pack);
								}, null);
							}
							else if (!user.HasOrganization())
							{
								await ADBAPI.GetProductAccess(user.Email, "ACA " + pack, (string output) =>
								{
									list.Add(pack);
								}, null);
							}
							else
							{
								await ADBAPI.GetProductAccess(user.Email, "iD " + pack, (string output) =>
								{
									list.Add(pack);
								}, null);
							}
						}));
					}
				});


				// Exits once the SDK callback sets either value and every pack's check has answered;
				// yielding null waits one frame per pass.
				while ((response == null && exception == "") || (checks != null && !checks.IsCompleted))
				{
					Debug.Log("Waiting for response");
					yield return null;
				}

				if (exception != "")
				{
					Debug.Log("Exception thrown : " + exception);
				}

				Debug.Log("returning data");
				// The set holds only packs whose ADBAPI callback ran. After an S3 exception with
				// no response, no pack checks start, so the set is passed empty.
				callback.Invoke(list);
			}
			else
			{
				callback.Invoke(null);
			}
		}

		public static IEnumerator ListBucketObjects(string S3Bucket, System.Action<string[]> callback, string prefix = "", string delimiter = "")
		{
			ListObjectsV2Request request;
			// A delimiter is used only together with a prefix; with no prefix the whole bucket is
			// listed and delimiter is ignored.
			if (!string.IsNullOrEmpty(prefix) && string.IsNullOrEmpty(delimiter))
			{
				request = new ListObjectsV2Request()
				{
					BucketName = S3Bucket,
					Prefix = prefix,
				};
			}
			else if (!string.IsNullOrEmpty(prefix) && !string.IsNullOrEmpty(delimiter))
			{
				request = new ListObjectsV2Request()
				{
					BucketName = S3Bucket,
					Prefix = prefix,
					Delimiter = delimiter,
				};
			}
			else
			{
				request = new ListObjectsV2Request()
				{
					BucketName = S3Bucket,
				};
			}
			// Returned unchanged when no listing arrives, so callers get this one-element
			// placeholder rather than an empty array.
			string[] objectList = new string[1] { "access denied" };
			ListObjectsV2Response response = null;
			string exception = "";
			Client.ListObjectsV2Async(request, (responseObject) =>
			{
				response = responseObject.Response;
				exception = responseObject.Exception != null ? responseObject.Exception.ToString() : "";

				if (response != null && response.S3Objects != null)
				{
					objectList = new string[response.S3Objects.Count];
					for (int n = 0; n < objectList.Length; n++)
					{
						string obj = response.S3Objects[n].Key;
						if (!string.IsNullOrEmpty(prefix))
						{
							// Replace removes every occurrence of prefix, not only the leading
							// one: with prefix iD/ the key iD/a.txt becomes a.txt.
							obj = obj.Replace(prefix, "");
						}
						objectList[n] = obj;
					}
				}
			});


			while (response == null && exception == "")
			{
				Debug.Log("Waiting for response");
				yield return null;
			}

			if (exception != "")
			{
				Debug.Log("Exception thrown : " + exception);
			}

			Debug.Log("returning data");
			callback.Invoke(objectList);
		}

		/// <summary>
		/// Downloads one object. The body is read on the coroutine side after the wait, saved to
		/// localFilename with the encrypt flag when a filename is given, and then passed on.
		/// </summary>
		public static IEnumerator GetItemBytes(string S3Bucket, string S3Path, System.Action<byte[]> callback, string localFilename = "", bool encrypt = false)
		{
			GetObjectRequest getRequest = new GetObjectRequest();
			getRequest.BucketName = S3Bucket;
			getRequest.Key = S3Path;

			GetObjectResponse response = null;
			string exception = "";
			byte[] data = new byte[1];
			Client.GetObjectAsync(S3Bucket, S3Path, (responseObject) =>
			{
				response = responseObject.Response;
				exception = responseObject.Exception != null ? responseObject.Exception.ToString() : "";
			});

			while (response == null && exception == "")
			{
				yield return null;
			}

			if (exception != "")
			{
				Debug.Log("Exception thrown : " + exception);
				// On failure the caller receives the initial one-byte array, not null.
				callback.Invoke(data);
			}
			else if(response.ResponseStream != null)
			{
				data = DataUtilities.ReadToEnd(response.ResponseStream);

				if(!string.IsNullOrEmpty(localFilename))
				{
					FileIO.SaveFile(localFilename, data, encrypt);
				}

				callback.Invoke(data);
			}
		}

		/// <summary>
		/// Works like GetItemBytes but decodes the body as text inside the SDK callback, where the
		/// optional save also happens. The caller's callback runs after every wait, with an empty
		/// string when nothing was read.
		/// </summary>
		public static IEnumerator GetItemString(string S3Bucket, string S3Path, System.Action<string> callback, string localFilename = "", bool encrypt = false)
		{
			GetObjectRequest getRequest = new GetObjectRequest();
			getRequest.BucketName = S3Bucket;
			getRequest.Key = S3Path;

			GetObjectResponse response = null;
			string exception = "";
			string data = "";
			Client.GetObjectAsync(S3Bucket, S3Path, (responseObject) =>
			{
				response = responseObject.Response;
				exception = responseObject.Exception != null ? responseObject.Exception.ToString() : "";
				if (response != null && response.ResponseStream != null)
				{
					using (StreamReader reader = new StreamReader(response.ResponseStream))
					{
						data = reader.ReadToEnd();
					}

					if (!string.IsNullOrEmpty(localFilename))
					{
						FileIO.SaveFile(localFilename, data, encrypt);
					}
				}
			});

			while (response == null && exception == "")
			{
				yield return null;
			}

			if (exception != "")
			{
				Debug.Log("Exception thrown : " + exception);
			}
			callback.Invoke(data);
		}
	}
}
