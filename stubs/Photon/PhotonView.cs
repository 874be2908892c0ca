// Stand-in for Photon PUN classic's PhotonView: RPC runs the [PunRPC] methods of the view's own object at once
// when the local player is among the targets, and leaves the call for each other player it is meant for in the
// room's folder (PhotonNetwork.sendRpc), where that player's run picks it up for its view of the same viewID,
// passing a PhotonMessageInfo with the sender when the method takes one.
using System.Linq;
using System.Reflection;
using UnityEngine;

public class PhotonView : MonoBehaviour
{
	public int viewID;
	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		parameters = parameters ?? new object[0];
		if (target != PhotonTargets.MasterClient || !PhotonNetwork.isMasterClient)
			PhotonNetwork.sendRpc(viewID, methodName, parameters, target == PhotonTargets.MasterClient);
		if (target == PhotonTargets.MasterClient ? PhotonNetwork.isMasterClient : target != PhotonTargets.Others && target != PhotonTargets.OthersBuffered)
			run(methodName, parameters, PhotonNetwork.player);
	}

	internal void run(string methodName, object[] parameters, PhotonPlayer sender)
	{
		var info = new PhotonMessageInfo { sender = sender, photonView = this, timestamp = Time.realtimeSinceStartup };
		foreach (var behaviour in GetComponents<MonoBehaviour>())
		{
			var method = rpcMethod(behaviour.GetType(), methodName);
			if (method != null)
				method.Invoke(behaviour, method.GetParameters().Length == parameters.Length + 1 ? parameters.Concat(new object[] { info }).ToArray() : parameters);
		}
	}

	static MethodInfo rpcMethod(System.Type type, string methodName)
	{
		for (; type != null; type = type.BaseType)
			foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (method.Name == methodName && method.IsDefined(typeof(PunRPC), true))
					return method;
		return null;
	}
}
