<%-- Stand-in for a shop's .asmx web service, for n_httpobject.InvokeWebService: served by WebHost.exe. --%>
<%@ WebService Language="C#" Class="Stock" %>
public class Stock : System.Web.Services.WebService { [System.Web.Services.WebMethod] public decimal Total(decimal price, int quantity) { return price * quantity; } }
