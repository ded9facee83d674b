// FnoLineItemData: an activation server from "name url dataUrl" and a line item for "activationId",
// printed in the forms the utility and the line-item information service exchange.
using System;
using System.IO;
using System.Xml.Serialization;
using FnoLineItemData;
using FnoLineItemInfoService;

static class Program
{
    static int Main(string[] args)
    {
        // All four arguments are required; any beyond the fourth are ignored.
        if (args.Length < 4)
        {
            Console.WriteLine("usage: FnoLineItemDataExample.exe serverName serverUrl dataServiceUrl activationId");
            return 1;
        }
        var server = new ActivationServer(args[0], args[1], args[2]);
        Console.WriteLine("server: " + server.ToString());
        Console.WriteLine("empty: " + server.IsEmpty());
        // The copy is built from the same three strings, so the printout shows whether Equals
        // compares contents rather than references.
        Console.WriteLine("equals a copy: " + server.Equals(new ActivationServer(args[0], args[1], args[2])));

        // Only the ID and the server's three fields are set; ProductState and LineItemExists keep
        // whatever FnoLineItem starts with, which the read-back line prints.
        var item = new FnoLineItem
        {
            ActivationID = args[3],
            ActivationServerName = server.ActivationServerName,
            ActivationServerUrl = server.ActivationServerUrl,
            FnoLineItemDataServerUrl = server.FnoLineItemDataServerUrl,
        };
        var serializer = new XmlSerializer(typeof(FnoLineItem));
        var writer = new StringWriter();
        serializer.Serialize(writer, item);
        // Console.WriteLine calls the writer's ToString, which returns the XML written so far; its
        // declaration names utf-16, the StringWriter's encoding.
        Console.WriteLine(writer);
        // Round trip: the same XML text is read back into a new FnoLineItem.
        var back = (FnoLineItem)serializer.Deserialize(new StringReader(writer.ToString()));
        Console.WriteLine("read back: {0} state {1} exists {2}", back.ActivationID, back.ProductState, back.LineItemExists);
        return 0;
    }
}
