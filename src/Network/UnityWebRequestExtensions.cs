/*
 * Lets a UnityWebRequest be awaited as a Task by yielding until its send operation reports done.
 */
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace BrasaVia.Network
{
    public static class UnityWebRequestExtensions
    {
        public static async Task SendWebRequest(this UnityWebRequest req)
        {
            var op = req.SendWebRequest();
            while (!op.isDone)
                await Task.Yield();
        }
    }
}
