// Stand-in for the Google Play Games plugin's saved games (GooglePlayGames.BasicApi.SavedGame):
// plain; no one is signed in, so every request answers AuthenticationError.
using System;

namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// The plugin's enum also has TimeoutError (-1) for a request that timed out; this stub has no
    /// such value.
    /// </summary>
    public enum SavedGameRequestStatus
    {
        Success = 1,
        InternalError = -2,
        AuthenticationError = -3,
        BadInputError = -4
    }

    /// <summary>
    /// The plugin offers further strategies, such as keeping the original, the unmerged or the most
    /// recently saved copy; this stub has only UseLongestPlaytime.
    /// </summary>
    public enum ConflictResolutionStrategy
    {
        UseLongestPlaytime
    }

    public interface ISavedGameMetadata
    {
        DateTime LastModifiedTimestamp { get; }
    }

    public interface IConflictResolver
    {
        void ChooseMetadata(ISavedGameMetadata chosenMetadata);
    }

    public delegate void ConflictCallback(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData);

    public class SavedGameMetadataUpdate
    {
        private SavedGameMetadataUpdate()
        {
        }

        public class Builder
        {
            public SavedGameMetadataUpdate Build()
            {
                // Build gives an update with no changes in this stub, while the plugin's builder
                // carries the description, cover image and played time set on it.
                return new SavedGameMetadataUpdate();
            }
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict, ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);

        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);

        void Delete(ISavedGameMetadata metadata);
    }

    internal class SignedOutSavedGameClient : ISavedGameClient
    {
        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            callback?.Invoke(SavedGameRequestStatus.AuthenticationError, null);
        }

        public void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict, ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
        {
            completedCallback?.Invoke(SavedGameRequestStatus.AuthenticationError, null);
        }

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            callback?.Invoke(SavedGameRequestStatus.AuthenticationError, null);
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            completedCallback?.Invoke(SavedGameRequestStatus.AuthenticationError, new byte[0]);
        }

        /// <summary>
        /// Delete does nothing in this stub, whereas the plugin removes the saved game.
        /// </summary>
        public void Delete(ISavedGameMetadata metadata)
        {
        }
    }
}
