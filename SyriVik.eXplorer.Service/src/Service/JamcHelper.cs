/*
 * Holds two status enumerations nested in an otherwise empty class, referred to as
 * JamcHelper.ExplorerDataJamStatusEnum and JamcHelper.JamcServicesStatusEnum.
 */
namespace SyriVik.eXplorer.Service
{
    public class JamcHelper
    {
        /// <summary>
        /// Unknown comes first in both enumerations, so it is the value 0 that an unset field
        /// holds. Inserting a member shifts the numbers of those after it.
        /// </summary>
        public enum ExplorerDataJamStatusEnum
        {
            Unknown,
            OK,
            NoRecentCommunication,
            NeedsAttention,
            WrongRegistration,
            ConnectionNotAvailable,
            NotRegistered,
            Registered,
            InvalidRegistrationKey,
            ConnectorAlreadyRegistered,
            InvalidApiKey,
            JamcNotAvailable,
            Initializing,
            Registering,
            CommunicationError,
            ServiceNotStarted,
            InvalidCertificate,
            CannotFetchCertificateRevocationList,
        }

        public enum JamcServicesStatusEnum
        {
            Unknown,
            OK,
            ServiceNotInstalled,
            ServiceNotRunnig
        }
    }
}
