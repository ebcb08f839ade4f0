/*
 * Checks an XML file against an optional XSD schema and prints each problem plus a verdict.
 * ParseXML reads every node through a validating reader; ValidationHandler and the exception path
 * queue messages in m_output, whose count decides success before the queue is drained to the
 * console.
 */
namespace ValidationSample 
{
 using System;
 using System.Xml;
 using System.Xml.Schema;
 using System.IO;
 using System.Text;
 using System.Collections;
 internal class Sample 
 {
  public static int Main(string[] args) 
  {
   if (args.Length>0) 
   {
    Sample s=new Sample();
    // An absent schema argument becomes an empty string, which ParseXML treats as no schema to
    // add.
    string uri=(args.Length>1)?args[1]:"";
    string ns=(args.Length>2)?args[2]:"";
    if (!s.ParseXML(args[0],uri,ns))
     return -1;
    return 0;
   }
   Console.WriteLine("usage:");
   Console.WriteLine("XMLValid xmlfile xsdschema targetnamaspace");
   return 0;
  }

  public bool ParseXML(String pathname,String schemaURI,String targetNamespaceURI) 
  {
   XmlTextReader reader=null;
   XmlValidatingReader validator=null;
   try 
   {
    reader=new XmlTextReader(pathname);
    validator=new XmlValidatingReader(reader);
    if (schemaURI.Length>0)
     validator.Schemas.Add(targetNamespaceURI,schemaURI);
    validator.ValidationType=ValidationType.Schema;
    validator.ValidationEventHandler+=new ValidationEventHandler(ValidationHandler);
    // Reading to the end drives validation; problems go to ValidationHandler rather than stopping
    // the loop.
    do {} while (validator.Read());
   }
   catch (System.Exception e) 
   {
    // Earlier validation messages are dropped so only the exception is reported.
    m_output.Clear();
    m_output.Enqueue("***XML file problem\n"+e.Message);
   }
   if (validator!=null)
    validator.Close();
   if (reader!=null)
    reader.Close();
   // Any queued message, warning or error, counts as failure.
   bool no_errors=m_output.Count==0;
   while (m_output.Count!=0)
    Console.WriteLine((String)(m_output.Dequeue()));
   Console.WriteLine(no_errors?"Validation ok!":"Validation failure!");
   return no_errors;
  }

  public void ValidationHandler(object sender,ValidationEventArgs args) 
  {
   StringBuilder sb=new StringBuilder(1024);
   StringWriter sw=new StringWriter(sb);
   sw.WriteLine("***Validation problem, severity:{0}",args.Severity);
   sw.WriteLine("Message:{0}",args.Message);
   sw.Close();
   m_output.Enqueue(sb.ToString());
  }

  private Queue m_output=new Queue();
 }
}
