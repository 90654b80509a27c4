/*
 * Wraps a TCP socket with a small state machine and binary read and write helpers. Connect starts
 * an asynchronous connect; when it completes, OnConnected builds the NetworkStream, BinaryReader
 * and BinaryWriter and sets the state. Callers must poll GetState until it leaves CONNECTING,
 * because the streams stay null until then. Write failures log the socket error code and mark the
 * layer DISCONNECTED. Strings are read as one byte per character.
 */
using UnityEngine;
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;

public class NetworkLayerTCP
{
	public enum NetworkState
	{
		DISCONNECTED,
		CONNECTED,
		CONNECTING,
		CONNECTING_TIMED_OUT
	}
	/// <summary>
	/// Replaced on every Connect, which closes the previous socket first.
	/// </summary>
	Socket socket;
	public NetworkStream	stream;
	public BinaryReader		reader;
	BinaryWriter		writer;
	
	/// <summary>
	/// Reused across calls so that reads do not allocate; the two string buffers only ever grow.
	/// </summary>
	private byte[] byteBuffer = new byte[1];
	private byte[] stringBuffer = new byte[128];
	private char[] charArrayBuffer = new char[128];
	
	NetworkState		state;
	
	public NetworkLayerTCP ()
	{
		
	}
	
	public NetworkState GetState()
	{
		if(state == NetworkState.CONNECTED)
		{
			// Socket.Connected reflects the last send or receive, so a dropped peer is noticed
			// here only after a read or write has failed.
			if(socket.Connected == false)
			{
				state = NetworkState.DISCONNECTED;
			}
		}
		
		return state;
	}
	
	public bool DataAvailable()
	{
		// Until a connect succeeds, stream is null, so this guard comes first.
		if(state != NetworkState.CONNECTED)
			return false;
			
		return stream.DataAvailable;
	}
	
	public void WriteByte(byte character)
	{
		try
		{
			writer.Write(character);
		}
		catch(IOException e)
		{
			Debug.LogError("Write failed error code: " + (e.InnerException as SocketException)?.ErrorCode);
			Disconnect();
		}
	}
	
	public void WriteInt32(int integer)
	{
		try
		{
			writer.Write(integer);
		}
		catch(IOException e)
		{
			Debug.LogError("Write failed error code: " + (e.InnerException as SocketException)?.ErrorCode);
			Disconnect();
		}
	}
	
	public void WriteSingle32(float floatingPoint)
	{
		try
		{
			writer.Write(floatingPoint);
		}
		catch(IOException e)
		{
			Debug.LogError("Write failed error code: " + (e.InnerException as SocketException)?.ErrorCode);
			Disconnect();
		}
	}
	
	public void WriteString(string text)
	{
		for(int i = 0; i < text.Length; i++)
		{
			try
			{
				// Each char goes through BinaryWriter's encoding, which is UTF-8 by default, so
				// ASCII text costs one byte per character.
				writer.Write(text[i]);
			}
			catch(IOException e)
			{
				Debug.LogError("Write failed error code: " + (e.InnerException as SocketException)?.ErrorCode);
				Disconnect();
			}
		}
	}
	
	public void Flush()
	{
		try
		{
			writer.Flush();
		}
		catch(IOException e)
		{
			Debug.LogError("Flush failed error code: " + (e.InnerException as SocketException)?.ErrorCode);
			Disconnect();
		}
	}
	
	public byte ReadByte()
	{
		// Stream.Read returns zero once the peer has closed; the layer is then DISCONNECTED and the
		// byte left from the previous call is returned.
		if (reader.BaseStream.Read(byteBuffer, 0, 1) == 0) Disconnect();
		
		return byteBuffer[0];
	}
	
	public int ReadInt32()
	{		
		// BinaryReader reads four little-endian bytes.
		return reader.ReadInt32();
	}
	
	public float ReadSingle32()
	{		
		return reader.ReadSingle();
	}
	
	public string ReadString(int length)
	{		
		if(length == 0)
		{
			return string.Empty;
		}
		
		// Grows both buffers to exactly length when they are too small, for example from 128 to
		// 300 for a 300-byte string; they never shrink.
		if(stringBuffer.Length < length)
		{
			System.Array.Resize(ref stringBuffer, length);
			System.Array.Resize(ref charArrayBuffer, length);
		}
		
		// Waits for all length bytes, which may arrive in more than one segment.
		reader.BaseStream.ReadExactly(stringBuffer, 0, length);
		
		for(int i = 0; i < length; i++)
			charArrayBuffer[i] = (char) stringBuffer[i];
		
		return new string(charArrayBuffer, 0, length);
	}

	public void Connect(string hostIP, int hostPort, string clientName)
	{		
		if (socket != null) socket.Close();
		socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		IPAddress ipAddress = IPAddress.Parse(hostIP);
		
		IPEndPoint connectEnd = new IPEndPoint(ipAddress, hostPort);

		SocketAsyncEventArgs whenConnected = new SocketAsyncEventArgs();
		whenConnected.Completed += OnConnected;
		
		whenConnected.RemoteEndPoint = connectEnd;
		whenConnected.UserToken = socket;
		
		state = NetworkState.CONNECTING;
		// ConnectAsync returns false when it finished synchronously, and then Completed is not
		// raised, so the handler is called directly.
		if (!socket.ConnectAsync(whenConnected)) OnConnected(socket, whenConnected);
	}
	
	/// <summary>
	/// Only changes the state; the socket and streams stay open until the next Connect closes them.
	/// </summary>
	public void Disconnect()
	{
		state = NetworkState.DISCONNECTED;
	}
	
	/// <summary>
	/// Can run on another thread when the connect completes asynchronously. Success sets CONNECTED
	/// after building the streams; a timeout gets its own state, and any other error leaves the
	/// layer DISCONNECTED.
	/// </summary>
	public void OnConnected(object o, SocketAsyncEventArgs eco)
	{		
		if(eco.SocketError == SocketError.Success)
		{
			stream = new NetworkStream(socket);
			reader = new BinaryReader(stream);
			writer = new BinaryWriter(stream);
			
			state = NetworkState.CONNECTED;
			
			return;
		}		
		if(eco.SocketError == SocketError.TimedOut)
		{	
			state = NetworkState.CONNECTING_TIMED_OUT;
			return;
		}
		
		state = NetworkState.DISCONNECTED;
	}
}
