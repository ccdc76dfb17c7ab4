/*
 * Declares a five-member contract with no shared state or required call order; the two documented
 * members report failure through return values, while the other three return void.
 */
namespace Welbeza.Services.Engines.MarketingWorkBenchEngine
{
    public interface IBuildFile
    {
        /// <summary>
       /// Function is responsible for building Custom Files via Tyesafe call.
       /// </summary>
       /// <param name="ProcessElementNode">the XmlNode that needs to be used for custom output</param>
       /// <param name="ErrorMessage">outputs the Error message</param>
       /// <returns>True if custom file build is successful else False</returns>
        bool BuildCustomOutputViaJOT(System.Xml.XmlNode ProcessElementNode, out string ErrorMessage);
        
        /// <summary>
        /// Function to Move Outputfile form Sharepath to Tempdirectory
        /// </summary>
        /// <param name="ProcessElementNode">the XmlNode that needs to be used for Move</param>
        /// <returns>Error Message</returns>
        string MoveOutputFile(System.Xml.XmlNode ProcessElementNode);

         /// <summary>
         /// Returns void, so an implementation can signal a failure only by throwing.
         /// </summary>
         void DeleteTempFolder(string JOSFilePath);

         /// <summary>
         /// Takes a name and a file path and returns nothing, so any outcome shows only through
         /// side effects or exceptions.
         /// </summary>
         void VerifyReplaceCustomDocModel(string CustomName,string CustomModelFilePath);

         /// <summary>
         /// Unlike the first two members, this reports no error message; failures can surface only
         /// as exceptions.
         /// </summary>
         void AddCompToRepo(string Path, string ComponentID);
    }
}
