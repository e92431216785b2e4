using UnityEngine;
using Amazon;

/// <summary>
/// Some logic to preinitialize AWS SDK before app comes up.
/// </summary>
public class AWSPreInitializer : MonoBehaviour
{
    void Start()
    {
        AWSConfigs.LoggingConfig.LogResponses = ResponseLoggingOption.Never;
        AWSConfigs.LoggingConfig.LogMetrics = false;
        // Route the SDK's HTTP calls through UnityWebRequest instead of its default client.
        AWSConfigs.HttpClient = AWSConfigs.HttpClientOption.UnityWebRequest;
    }
}
