// Stand-in for the COM library mshtml (the web browser's document model), which no package registry
// serves. It declares only the interfaces and members that the payment Form calls; the browser's
// document itself comes from the WebBrowser control on Windows, and nothing here renders a page.
using System.Collections;

namespace mshtml
{
    public delegate bool HTMLButtonElementEvents_onclickEventHandler();

    public interface HTMLButtonElementEvents_Event
    {
        event HTMLButtonElementEvents_onclickEventHandler onclick;
    }

    public interface IHTMLDocument3
    {
        IHTMLElementCollection getElementsByTagName(string v);

        IHTMLElement getElementById(string v);
    }

    public interface IHTMLElementCollection : IEnumerable
    {
    }

    public interface IHTMLElement
    {
        string id { get; }

        string innerText { get; }

        object getAttribute(string strAttributeName);
    }
}
