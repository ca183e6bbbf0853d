using Business.Communication.RestAPI;

/// <summary>
/// Main Class of the REST API Server
/// </summary>
class Program
{
    /// <summary>
    /// Start RestAPI
    /// </summary>
    static void Main(string[] args)
    {
        var restAPIStarter = new RestAPIStarter();
        restAPIStarter.Start();
    }
}
