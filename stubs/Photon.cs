// Stand-in for Photon PUN (Photon.Pun): the session state that the host sets, and a PhotonView
// that records each RPC for the host to read, as there is no network. Not Photon.
using System.Collections.Generic;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { Others }

    public static class PhotonNetwork
    {
        public static bool InRoom;
        public static bool IsMasterClient;
    }

    public class PhotonView : MonoBehaviour
    {
        public readonly List<(string method, RpcTarget target, object[] parameters)> Sent = new List<(string, RpcTarget, object[])>();

        public void RPC(string methodName, RpcTarget target, params object[] parameters) => Sent.Add((methodName, target, parameters));
    }
}
