// Stand-in for the Firebase Unity SDK core (Firebase namespace): plain; the dependency check
// always reports Available.
using System;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableOther
    }

    public class FirebaseException : Exception
    {
    }

    public static class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}
