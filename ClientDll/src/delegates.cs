using System;
/// <summary>
/// Only delegates in this file
/// </summary>

public delegate void OnConnectError(String MessageError);

public delegate void OnReceive(RequestAnswer Message);

public delegate void OnReceiveIP();
