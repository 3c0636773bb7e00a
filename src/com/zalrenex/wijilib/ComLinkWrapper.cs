/*
 * Wraps a ComLink and forwards every IComLink, ICom and IAdvancedComLink call to it. Most members
 * put the call in a try/catch that turns any exception into one built by the WijiCom's
 * ExceptionFactory, with a short message and the original exception as the cause. Callers
 * therefore see one exception type from the factory, whatever failed lower down.
 * getDialogProtocolVersion and the five encapsulation members at the end forward without this
 * handling, so their exceptions reach the caller unchanged. The wrapped link and the WijiCom are
 * set in the constructor and shared by all members.
 */
using System;

using com.zalrenex.comport;

namespace com.zalrenex.wijilib
{
	 public class ComLinkWrapper : IComLink, ICom, IAdvancedComLink
	 {

		  /// <summary>
		  /// Builds its own ComLink from the port and WijiCom, so the wrapper owns a fresh link and
		  /// nothing else holds it.
		  /// </summary>
		  public ComLinkWrapper(ICom com, WijiCom cominterface)
		  {
				_wijiCom = cominterface;
				_wrappedSubject = new ComLink(com, cominterface);
		  }

		  /// <summary>
		  /// Wraps a ComLink that already exists, so several holders can share one link.
		  /// cominterface still has to be given, because every catch block asks its
		  /// ExceptionFactory for the exception to throw.
		  /// </summary>
		  public ComLinkWrapper(ICom com, WijiCom cominterface, ComLink wrappedSubject)
		  {
				_wijiCom = cominterface;
				_wrappedSubject = wrappedSubject;
		  }

		  /// <summary>
		  /// The link that every call is forwarded to; it is never null after either constructor
		  /// unless null was passed in.
		  /// </summary>
		  private ComLink _wrappedSubject;

		  /// <summary>
		  /// Every forwarding member except getDialogProtocolVersion reads the link through this
		  /// property.
		  /// </summary>
		  private ComLink WrappedSubject
		  {
				get
				{
					 return _wrappedSubject;
				}

				set
				{
					 _wrappedSubject = value;
				}
		  }

		  /// <summary>
		  /// Used only for its ExceptionFactory, to turn failures into communication exceptions.
		  /// </summary>
		  private WijiCom _wijiCom;

		  /// <summary>
		  /// Not in a try/catch, so an exception from the wrapped link reaches the caller as it was
		  /// thrown.
		  /// </summary>
		  public virtual int getDialogProtocolVersion()
		  {
				return _wrappedSubject.getDialogProtocolVersion();
		  }

		  /// <summary>
		  /// Even just reading the connection state can throw; that failure is reported as a
		  /// communication exception like any other.
		  /// </summary>
		  public bool IsConnected
		  {
				get
				{
					 try
					 {
						  return WrappedSubject.IsConnected;
					 }
					 catch (Exception e)
					 {
						  // Catches every exception, including one already made by the factory, so
						  // a ComException from the link is wrapped a second time with this
						  // message.
						  throw _wijiCom.ExceptionFactory.getComException("Could not verify if IsConnected", e);
					 }
				}
		  }

		  /// <summary>
		  /// The boolean result comes straight from the wrapped link; only a thrown exception is
		  /// changed.
		  /// </summary>
		  public bool Connect()
		  {
				try
				{
					 return WrappedSubject.Connect();
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not connect", e);
				}
		  }

		  public bool Disconnect()
		  {
				try
				{
					 return WrappedSubject.Disconnect();
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not disconnect", e);
				}
		  }

		  /// <summary>
		  /// Has no return value, so a failed abort shows only as the factory exception thrown
		  /// here.
		  /// </summary>
		  public void Abort()
		  {
				try
				{
					 WrappedSubject.Abort();
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not abort", e);
				}
		  }

		  /// <summary>
		  /// Reads a flag that is stored in the wrapped link, not in the wrapper.
		  /// </summary>
		  public bool getAddJoinWithNoAddress()
		  {
				try
				{
					 return WrappedSubject.getAddJoinWithNoAddress();
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not get the join address flag", e);
				}
		  }

		  public virtual void setAddJoinWithNoAddress(bool value)
		  {
				try
				{
					 WrappedSubject.setAddJoinWithNoAddress(value);
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not set the join address flag", e);
				}
		  }

		  /// <summary>
		  /// This overload returns the reply as a string. The overload with waitedMessages returns
		  /// a CommandResult instead.
		  /// </summary>
		  public virtual string SendText(string sensorName, string text, bool waitSharp, bool waitEcho, int timeout, bool isPassword = false)
		  {
				try
				{
					 return WrappedSubject.SendText(sensorName, text, waitSharp, waitEcho, timeout, isPassword);
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not send the text", e);
				}
		  }

		  /// <summary>
		  /// waitedMask, minlength and sizeInMessage are passed on unchanged; the wrapper reads or
		  /// checks none of them.
		  /// </summary>
		  public virtual byte[] SendCommand(string sensorName, byte[] command, byte[] waitedMask, int timeout, int minlength, bool sizeInMessage)
		  {
				try
				{
					 return WrappedSubject.SendCommand(sensorName, command, waitedMask, timeout, minlength, sizeInMessage);
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not send the command", e);
				}
		  }

		  public bool ReadWijiiAck()
		  {
				try
				{
					 return WrappedSubject.ReadWijiiAck();
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not read the ACK", e);
				}
		  }

		  /// <summary>
		  /// isPassword defaults to false here as in the other overloads, so callers who leave it
		  /// out pass false down to the link.
		  /// </summary>
		  public virtual CommandResult SendText(string sensorName, string text, bool waitSharp, bool waitEcho, string[] waitedMessages, bool ignoreCase, int timeout, bool isPassword = false)
		  {
				try
				{
					 return WrappedSubject.SendText(sensorName, text, waitSharp, waitEcho, waitedMessages, ignoreCase, timeout, isPassword);
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not send the text", e);
				}
		  }

		  /// <summary>
		  /// Adds writeOnWait and autoAddCr to the overload above, and like the others only
		  /// forwards them.
		  /// </summary>
		  public CommandResult SendText(string sensorName, string text, bool waitSharp, bool waitEcho, string[] waitedMessages, bool ignoreCase, int timeout, bool writeOnWait, bool autoAddCr, bool isPassword = false)
		  {
				try
				{
					 return WrappedSubject.SendText(sensorName, text, waitSharp, waitEcho, waitedMessages, ignoreCase, timeout, writeOnWait, autoAddCr, isPassword);
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not send the text", e);
				}
		  }

		  /// <summary>
		  /// The wrapper holds no buffer of its own, so flushing works only on the wrapped link.
		  /// </summary>
		  public void FlushIn()
		  {
				try
				{
					 WrappedSubject.FlushIn();
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not flush", e);
				}
		  }

		  /// <summary>
		  /// Reads into datas starting at begin and returns what the link returns. The wrapper adds
		  /// no bounds check on begin or length.
		  /// </summary>
		  public virtual int Read(int ADS, RFPorts port, bool multipleMessages, int timeout, byte[] datas, int begin, int length)
		  {
				try
				{
					 return WrappedSubject.Read(ADS, port, multipleMessages, timeout, datas, begin, length);
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not read the datas", e);
				}
		  }

		  /// <summary>
		  /// Adds endMessage and minlength to the Read overload above and passes them to the link.
		  /// </summary>
		  public virtual int Read(int ADS, RFPorts port, bool multipleMessages, bool endMessage, int timeout, byte[] datas, int begin, int length, int minlength)
		  {
				try
				{
					 return WrappedSubject.Read(ADS, port, multipleMessages, endMessage, timeout, datas, begin, length, minlength);
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not read the datas", e);
				}
		  }

		  /// <summary>
		  /// The catch message says "read" for this write overload and for the other Write and
		  /// WriteByte overloads below.
		  /// </summary>
		  public virtual bool Write(int ADC, RFPorts port, byte[] datas, int begin, int length)
		  {
				try
				{
					 return WrappedSubject.Write(ADC, port, datas, begin, length);
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not read the datas", e);
				}
		  }

		  /// <summary>
		  /// datas is sent as text; any end-of-line handling is left to the link.
		  /// </summary>
		  public virtual bool WriteText(int ADC, string datas)
		  {
				try
				{
					 return WrappedSubject.WriteText(ADC, datas);
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not write the text", e);
				}
		  }

		  public virtual bool WriteText(int ADC, string datas, bool autoAddCr)
		  {
				try
				{
					 return WrappedSubject.WriteText(ADC, datas, autoAddCr);
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not write the text", e);
				}
		  }

		  public virtual int ReadByte(int ADS, RFPorts port, int timeout)
		  {
				try
				{
					 return WrappedSubject.ReadByte(ADS, port, timeout);
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not read the byte", e);
				}
		  }

		  public virtual bool WriteByte(int ADC, RFPorts port, byte data)
		  {
				try
				{
					 return WrappedSubject.WriteByte(ADC, port, data);
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not read the byte", e);
				}
		  }

		  /// <summary>
		  /// The address is stored in the wrapped link, so getAddress returns it from there.
		  /// </summary>
		  public virtual void setAddress(int address)
		  {
				try
				{
					 WrappedSubject.setAddress(address);
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not set the port address", e);
				}
		  }

		  public int getAddress()
		  {
				try
				{
					 return WrappedSubject.getAddress();
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not get the port address", e);
				}
		  }

		  /// <summary>
		  /// This overload returns a new array from the link instead of filling one that the caller
		  /// passes in.
		  /// </summary>
		  public virtual byte[] Read(int timeout)
		  {
				try
				{
					 return WrappedSubject.Read(timeout);
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not read the datas", e);
				}
		  }

		  /// <summary>
		  /// Fills the caller's buffer and returns the link's int result.
		  /// </summary>
		  public virtual int Read(int timeout, byte[] datas, int begin, int length)
		  {
				try
				{
					 return WrappedSubject.Read(timeout, datas, begin, length);
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not read the datas", e);
				}
		  }

		  public virtual bool Write(byte[] datas)
		  {
				try
				{
					 return WrappedSubject.Write(datas);
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not read the datas", e);
				}
		  }

		  public virtual bool Write(byte[] datas, int begin, int length)
		  {
				try
				{
					 return WrappedSubject.Write(datas, begin, length);
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not read the datas", e);
				}
		  }

		  /// <summary>
		  /// The link's int result is returned unchanged, so any special value for "no byte" comes
		  /// from the link.
		  /// </summary>
		  public virtual int ReadByte(int timeout)
		  {
				try
				{
					 return WrappedSubject.ReadByte(timeout);
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not read the byte", e);
				}
		  }

		  public virtual bool WriteByte(byte data)
		  {
				try
				{
					 return WrappedSubject.WriteByte(data);
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not read the byte", e);
				}
		  }

		  /// <summary>
		  /// Wrapped like the other calls, so even a simple query can throw the factory exception.
		  /// </summary>
		  public int DataAvailable()
		  {
				try
				{
					 return WrappedSubject.DataAvailable();
				}
				catch (Exception e)
				{
					 throw _wijiCom.ExceptionFactory.getComException("Could not get data availabe", e);
				}
		  }

		  /// <summary>
		  /// This member and those below forward straight to the link without the exception
		  /// handling.
		  /// </summary>
		  public bool isEncapsulateSuspended()
		  {
				return WrappedSubject.isEncapsulateSuspended();
		  }

		  public void setEncapsulateSuspended(bool value)
		  {
				WrappedSubject.setEncapsulateSuspended(value);
		  }


		  /// <summary>
		  /// Returns whatever string the wrapped link holds, unchanged.
		  /// </summary>
		  public string getCommandClosePort()
		  {
				return WrappedSubject.getCommandClosePort();
		  }

		  public bool canEncapsulate()
		  {
				return WrappedSubject.canEncapsulate();
		  }

		  public void setCanEncapsulate(bool value)
		  {
				WrappedSubject.setCanEncapsulate(value);
		  }
	 }
}
