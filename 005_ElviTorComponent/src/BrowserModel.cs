/*
 * Declares the callback type that receives a single browser request.
 */
namespace ElviTor.Component;

public delegate void OperateDelegate(BrowserRequest browserModel);
