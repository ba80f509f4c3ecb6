/*
 * Holds one socket with a 256-byte receive buffer and a builder that accumulates text.
 */
using System.Net.Sockets;
using System.Text;

namespace Client
{
  public class StateObject
  {
    public Socket workSocket = null;
    public const int BufferSize = 256;
    public byte[] buffer = new byte[BufferSize];
    public StringBuilder sb = new StringBuilder();
  }
}
