// Stand-in for the AWS SDK for Unity (not served here): S3 is answered from the folder in env S3_STUB_ROOT.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Amazon.Runtime;
using Amazon.S3.Model;

namespace Amazon
{
    public enum ResponseLoggingOption { Never, OnError, Always }

    public class LoggingConfig
    {
        public ResponseLoggingOption LogResponses;
        public bool LogMetrics;
    }

    public static class AWSConfigs
    {
        public enum HttpClientOption { UnityWWW, UnityWebRequest }

        public static readonly LoggingConfig LoggingConfig = new();
        /// <summary>
        /// Setting these has no effect in this stub; in the SDK they choose response logging and
        /// the Unity web transport used for requests.
        /// </summary>
        public static HttpClientOption HttpClient;
    }

    public class RegionEndpoint
    {
        public static readonly RegionEndpoint USWest2 = new();
    }
}

namespace Amazon.Runtime
{
    public class AWSCredentials
    {
    }

    public class AmazonServiceResult<TRequest, TResponse>
    {
        public TRequest Request;
        public TResponse Response;
        public Exception Exception;
    }

    public delegate void AmazonServiceCallback<TRequest, TResponse>(AmazonServiceResult<TRequest, TResponse> responseObject);
}

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : AWSCredentials
    {
        /// <summary>
        /// The pool id and region are ignored here; the SDK's CognitoAWSCredentials get their
        /// credentials from that identity pool.
        /// </summary>
        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
        }
    }
}

namespace Amazon.S3
{
    public interface IAmazonS3
    {
        void ListObjectsV2Async(ListObjectsV2Request request, AmazonServiceCallback<ListObjectsV2Request, ListObjectsV2Response> callback);
        void GetObjectAsync(string bucketName, string key, AmazonServiceCallback<GetObjectRequest, GetObjectResponse> callback);
    }

    public class AmazonS3Client : IAmazonS3
    {
        public AmazonS3Client(AWSCredentials credentials, RegionEndpoint region)
        {
        }

        /// <summary>
        /// Every matching key comes back in one response; S3 returns at most 1000 per call and
        /// marks the rest as truncated.
        /// </summary>
        public void ListObjectsV2Async(ListObjectsV2Request request, AmazonServiceCallback<ListObjectsV2Request, ListObjectsV2Response> callback)
        {
            Answer(request, callback, () =>
            {
                string dir = Bucket(request.BucketName), prefix = request.Prefix ?? "", delimiter = request.Delimiter;
                var response = new ListObjectsV2Response();
                foreach (string key in Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                    .Select(f => Path.GetRelativePath(dir, f))
                    .Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).Order(StringComparer.Ordinal))
                {
                    int i = string.IsNullOrEmpty(delimiter) ? -1 : key.IndexOf(delimiter, prefix.Length, StringComparison.Ordinal);
                    string common = i < 0 ? null : key.Substring(0, i + delimiter.Length);
                    if (common == null)
                        response.S3Objects.Add(new S3Object { Key = key });
                    else if (!response.CommonPrefixes.Contains(common))
                        response.CommonPrefixes.Add(common);
                }
                return response;
            });
        }

        public void GetObjectAsync(string bucketName, string key, AmazonServiceCallback<GetObjectRequest, GetObjectResponse> callback)
        {
            Answer(new GetObjectRequest { BucketName = bucketName, Key = key }, callback, () =>
                new GetObjectResponse { ResponseStream = new MemoryStream(File.ReadAllBytes(Path.Combine(Bucket(bucketName), key))) });
        }

        // A missing bucket or key throws from the file system.
        static string Bucket(string name) => Path.Combine(Environment.GetEnvironmentVariable("S3_STUB_ROOT") ?? "", name);

        // Callback posted to the caller's SynchronizationContext, inline when there is none.
        static void Answer<Q, R>(Q request, AmazonServiceCallback<Q, R> callback, Func<R> work)
        {
            var context = SynchronizationContext.Current;
            var result = new AmazonServiceResult<Q, R> { Request = request };
            try
            {
                result.Response = work();
            }
            catch (Exception e)
            {
                result.Exception = e;
            }
            if (context == null)
                callback(result);
            else
                context.Post(_ => callback(result), null);
        }
    }
}

namespace Amazon.S3.Model
{
    public class ListObjectsV2Request
    {
        public string BucketName;
        public string Prefix;
        public string Delimiter;
    }

    public class ListObjectsV2Response
    {
        public List<S3Object> S3Objects = new();
        public List<string> CommonPrefixes = new();
    }

    public class S3Object
    {
        public string Key;
    }

    public class GetObjectRequest
    {
        public string BucketName;
        public string Key;
    }

    public class GetObjectResponse
    {
        public Stream ResponseStream;
    }
}
