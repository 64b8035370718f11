/*
 * Exposes local settings: the CSV folder, API key, connector API URL and timeout, with a setter
 * for the timeout.
 */
namespace Explorer.Jam.Service
{
	public interface ILocalConfiguration
	{
		string CsvPath { get; }
		string ApiKey { get; }
		string JamcApiUrl { get; }
		string JamcApiTimeout { get; }

		void UpdateJamcApiTimeout(string timeout);
	}
}
