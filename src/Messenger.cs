using System;
using System.Collections.Generic;
using SLua;

/// <summary>
/// Hands each received package to the listeners of its protocol id, in the order they were added.
/// </summary>
[CustomLuaClass]
public class Messenger
{
    static Dictionary<ushort, List<Action<SocketReader>>> _listeners = new Dictionary<ushort, List<Action<SocketReader>>>();

    public static void AddListener(ushort protocolId, Action<SocketReader> listener)
    {
        List<Action<SocketReader>> list;
        if (!_listeners.TryGetValue(protocolId, out list))
        {
            list = new List<Action<SocketReader>>();
            _listeners[protocolId] = list;
        }
        list.Add(listener);
    }

    public static void Dispatch(ushort protocolId, SocketReader pkg)
    {
        List<Action<SocketReader>> list;
        if (!_listeners.TryGetValue(protocolId, out list))
        {
            return;
        }
        foreach (Action<SocketReader> listener in list.ToArray())
        {
            listener(pkg);
        }
    }
}
