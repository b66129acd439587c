/*
 * Runs connection operations against one master Clib access manager, which is taken from the
 * platform object manager when the helper is built. These operations list connections, connect,
 * convert between net client and net box index, and disconnect. Each operation first checks
 * STAInvoker.InvokeRequired and, if so, re-runs itself through the STA invoker; the call it makes
 * there then takes the direct path. The direct path calls ConnectionManager.Instance with the
 * stored manager. A ClibAccessException is reported to the message wrapper as a ClibError and
 * turned into a failure value rather than rethrown. Private overloads pack the success flag and
 * value into FunctionCallResult, and the public methods unpack them into out parameters.
 */
using torneTec.Common.Automation;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;

using torneTec.PlatformManagement.PlatformObjects.Utils;
using torneTec.PlatformManagement.Foundation.Utils;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace torneTec.PlatformManagement.PlatformSeekers
{
  public sealed class ConnectionHelper : DisposableClass
  {    
    /// <summary>
    /// Net box type codes passed through to ConnectionManager.Connect; TryConnect uses the PXABX
    /// value by default.
    /// </summary>
    internal const int DS_NETWORK_BOX_TYPE_PXABX = 1;
    internal const int DS_NETWORK_BOX_TYPE_MABX = 2;
    
    IClibAccessManagement clibAccessMgr;
    IPlatformObjectAccessInternal platformObjectMgr;
    IMessageWrapper messageWrapper;

    /// <summary>
    /// Uses ConnectionType.Automation when no connection type is given.
    /// </summary>
    public ConnectionHelper( IPlatformObjectManager pom, IMessageWrapper msgWrapper ) : this( pom, msgWrapper, ConnectionType.Automation ) { }
    public ConnectionHelper( IPlatformObjectManager pom, IMessageWrapper msgWrapper, ConnectionType conType )
    {
      // pom must implement IPlatformObjectAccessInternal; otherwise the cast gives null and the
      // next line throws NullReferenceException.
      platformObjectMgr = pom as IPlatformObjectAccessInternal;
      clibAccessMgr = platformObjectMgr.GetMasterClibAccessManagement( conType );
      messageWrapper = msgWrapper;
    }

    public bool IsConnected
    {
      get
      {
        return GetIsConnected( );
      }
    }

    /// <summary>
    /// True when ConnectionManager reports at least one connection for this manager; false if that
    /// query throws ClibAccessException.
    /// </summary>
    bool GetIsConnected()
    {
      STAInvoker staInvoker = STAInvokerAccess.STAInvoker;
      // Hands the same method to the STA invoker, which runs it on the STA thread where
      // InvokeRequired is false and the real query runs.
      if ( staInvoker.InvokeRequired )
      {
        STAInvoker.STACallWrapper < bool > staCallWrapper = GetIsConnected;
        return staInvoker.Call( staCallWrapper );
      }
      try
      {
        return ConnectionManager.Instance.GetConnections( clibAccessMgr ).Any( );
      }
      catch ( ClibAccessException ex )
      {
        messageWrapper.Submit( new torneTec.PlatformManagement.PlatformObjects.Messages.ClibError( ex.DspErrorCode ));
        return false;
      }
    }

    public IClibAccessManagement ClibAccessManagement
    {
      get
      {
        return clibAccessMgr;
      }
    }

    public IEnumerable<string> CurrentConnections
    {
      get
      {
        // The list is copied before it is returned, so callers enumerate a snapshot; on a Clib
        // error it is empty.
        return GetCurrentConnections( ).Cast<string>( );
      }
    }

    private ArrayList GetCurrentConnections( )
    {
      STAInvoker staInvoker = STAInvokerAccess.STAInvoker;
      if ( staInvoker.InvokeRequired )
      {
        STAInvoker.STACallWrapper < ArrayList > staCallWrapper = GetCurrentConnections;
        return staInvoker.Call( staCallWrapper );
      }
      try
      {
        return new ArrayList( ConnectionManager.Instance.GetConnections( clibAccessMgr ).ToList( ) );
      }
      catch ( ClibAccessException ex )
      {
        messageWrapper.Submit( new torneTec.PlatformManagement.PlatformObjects.Messages.ClibError( ex.DspErrorCode ));
        return new ArrayList( );
      }
    }

    /// <summary>
    /// Returns false with netBoxIndex 0 for a null or empty net client, without calling
    /// ConnectionManager.
    /// </summary>
    public bool TryConnect( string netClient, out uint netBoxIndex, string platformName, int netBoxType = DS_NETWORK_BOX_TYPE_PXABX )
    {
      netBoxIndex = 0u;

      if ( string.IsNullOrEmpty( netClient ) )
      {
        return false;
      }

      bool rst = false;

      // The InfoTryingToConnect message naming the platform is a lazy context around the whole
      // attempt.
      using ( messageWrapper.CreateLazyContext( new torneTec.PlatformManagement.PlatformSeekers.Messages.InfoTryingToConnect( platformName ) ) )
      {
        try
        {
          FunctionCallResult ret = Connect( netClient, netBoxType );
          // ReturnValue holds a boxed uint from Connect, and it is 0U when Connect caught an
          // error, so a failed attempt leaves netBoxIndex at 0.
          netBoxIndex = Convert.ToUInt32( ret.ReturnValue );
          rst = ret.Success;
        }
        catch ( ClibAccessException ex )
        {
          messageWrapper.Submit( new torneTec.PlatformManagement.PlatformObjects.Messages.ClibError( ex.DspErrorCode ));
        }
      }

      return rst;
    }

    private FunctionCallResult Connect( string netClient, int netBoxType )
    {
      STAInvoker staInvoker = STAInvokerAccess.STAInvoker;
      if ( staInvoker.InvokeRequired )
      {
        // The wrapper type carries both arguments so the STA thread can repeat this call with the
        // same net client and box type.
        STAInvoker.STACallWrapper < FunctionCallResult, string, int > staCallWrapper = Connect;
        return staInvoker.Call( staCallWrapper, netClient, netBoxType );
      }
      try
      {
        uint netBoxIndex = 0u;
        bool success = ConnectionManager.Instance.Connect( clibAccessMgr, netClient, netBoxType, out netBoxIndex );
        return new FunctionCallResult { Success = success, ReturnValue = netBoxIndex };
      }
      catch ( ClibAccessException ex )
      {
        messageWrapper.Submit( new torneTec.PlatformManagement.PlatformObjects.Messages.ClibError( ex.DspErrorCode ));
        return new FunctionCallResult { Success = false, ReturnValue = 0U };
      }
    }

    /// <summary>
    /// Resolves the index assigned to a net client; on a Clib error the result is false with index
    /// 0.
    /// </summary>
    public bool GetNetBoxIndex( string netClient, out uint netBoxIndex )
    {
      FunctionCallResult ret = GetNetBoxIndex( netClient );
      netBoxIndex = Convert.ToUInt32( ret.ReturnValue );
      return ret.Success;
    }

    private FunctionCallResult GetNetBoxIndex( string netClient )
    {
      STAInvoker staInvoker = STAInvokerAccess.STAInvoker;
      if ( staInvoker.InvokeRequired )
      {
        STAInvoker.STACallWrapper < FunctionCallResult, string > staCallWrapper = GetNetBoxIndex;
        return staInvoker.Call( staCallWrapper, netClient );
      }
      try
      {
        uint netBoxIndex;
        bool success = ConnectionManager.Instance.GetNetBoxIndex( clibAccessMgr, netClient, out netBoxIndex );
        return new FunctionCallResult { Success = success, ReturnValue = netBoxIndex };
      }
      catch ( ClibAccessException ex )
      {
        messageWrapper.Submit(new torneTec.PlatformManagement.PlatformObjects.Messages.ClibError( ex.DspErrorCode ));
        return new FunctionCallResult { Success = false, ReturnValue = 0U };
      }
    }

    public bool GetNetClient( uint netBoxIndex, out string netClient )
    {
      FunctionCallResult ret = GetNetClient( netBoxIndex );
      // On failure ReturnValue is String.Empty, so netClient comes back as an empty string rather
      // than null.
      netClient = (string)ret.ReturnValue;
      return ret.Success;
    }

    private FunctionCallResult GetNetClient( uint netBoxIndex )
    {
      STAInvoker staInvoker = STAInvokerAccess.STAInvoker;
      if ( staInvoker.InvokeRequired )
      {
        STAInvoker.STACallWrapper < FunctionCallResult, uint > staCallWrapper = GetNetClient;
        return staInvoker.Call( staCallWrapper, netBoxIndex );
      }
      try
      {
        string netClient;
        bool success = ConnectionManager.Instance.GetNetClient( clibAccessMgr, netBoxIndex, out netClient );
        return new FunctionCallResult { Success = success, ReturnValue = netClient };
      }
      catch ( ClibAccessException ex )
      {
        messageWrapper.Submit(new torneTec.PlatformManagement.PlatformObjects.Messages.ClibError( ex.DspErrorCode ));
        return new FunctionCallResult { Success = false, ReturnValue = String.Empty };
      }
    }

    /// <summary>
    /// Looks up the index first; if that lookup fails, nothing is disconnected and no further
    /// message is sent.
    /// </summary>
    public void Disconnect( string netClient )
    {
      uint netBoxIdx = 0U;
      if ( GetNetBoxIndex( netClient, out netBoxIdx ) )
      {
        Disconnect( netBoxIdx );
      }
    }

    public void Disconnect( uint netBoxIndex )
    {
      STAInvoker staInvoker = STAInvokerAccess.STAInvoker;
      if ( staInvoker.InvokeRequired )
      {
        // The void wrapper variant is used because Disconnect returns nothing to pass back from
        // the STA thread.
        STAInvoker.STACallWrapperVoid <uint> staCallWrapper = Disconnect;
        staInvoker.Call( staCallWrapper, netBoxIndex );
        return;
      }
      try
      {
        ConnectionManager.Instance.Disconnect( clibAccessMgr, netBoxIndex );
      }
      catch ( ClibAccessException ex )
      {
        messageWrapper.Submit( new torneTec.PlatformManagement.PlatformObjects.Messages.ClibError( ex.DspErrorCode ));
      }
    }
    public void RefreshInterfaceConnection()
    {
      // Calls the manager directly, without the STA invoker and without catching
      // ClibAccessException.
      clibAccessMgr.RefreshInterfaceConnection();
    }
    /// <summary>
    /// When disposing, only drops the references to the managers; it does not dispose them.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if ( disposing )
      {
        clibAccessMgr = null;
        platformObjectMgr = null;
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// Carries a success flag together with a boxed value, a uint index or a string client, back
    /// from calls made through the STA invoker.
    /// </summary>
    internal class FunctionCallResult
    {
      public bool Success { get; set; }
      public object ReturnValue { get; set; }
    }
  }
}
