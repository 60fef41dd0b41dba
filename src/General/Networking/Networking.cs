/*
 * Defines the incoming-message record, raw packet bytes plus sender, and a base transport that
 * queues received messages for a consumer to drain. Subclasses must override both Send overloads,
 * which throw otherwise, and fill messageQueueIn from their receive side.
 */
using System;
using General.Networking.Statistics;
using Welremex;
using Welremex.Collections.Threadsafe;

namespace General.Networking
{
	public struct Message
	{
		public Message(byte[] data, NetworkID sender)
		{
			this.Sender = sender;
			this.Packet = data;
		}

		public readonly NetworkID Sender;

		public readonly byte[] Packet;
	}

	public class NetworkAbstracter
	{
		public NetworkAbstracter()
		{
		}

		public virtual int MessagesInCount
		{
			get
			{
				return this.messageQueueIn.Count;
			}
		}

		public virtual void OnDisconnect(NetworkID id)
		{
		}

		public virtual void Close()
		{
			// Any undelivered incoming messages are dropped.
			this.messageQueueIn.Clear();
		}

		public virtual Message GetMessage()
		{
			return this.messageQueueIn.Dequeue();
		}

		public virtual void Send(byte[] data, NetworkMessageReliability reliability)
		{
			throw new NotImplementedException("NetworkAbstracter.Send (data) should be overridden");
		}

		public virtual void Send(byte[] data, NetworkID goal, NetworkMessageReliability reliability)
		{
			throw new NotImplementedException("NetworkAbstracter.Send (data, goal) should be overridden");
		}

		public ThreadedQueue<Message> messageQueueIn = new ThreadedQueue<Message>(4);
	}
}
