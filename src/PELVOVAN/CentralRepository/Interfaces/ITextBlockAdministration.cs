using System.Collections.Generic;

namespace PELVOVAN.CentralRepository.Interfaces
{
    /// <summary>
    /// Manages customer text block administration.
    /// </summary>
    public interface ITextBlockAdministration
    {
        /// <summary>Retrieves a text block from the data base by its name.</summary>
        /// <param name="language">the resource language of the text block.</param>
        /// <param name="name">resource name that was assigned to the text block during its creation</param>
        /// <returns>an instance of class <see cref="TextBlock"/> which contains the text block data
        /// that are required to create an instance of the class AmSpeechResource or SpeechResourceGroup.</returns>
        /// <exception cref="Exceptions.SpeechResourceException">the text block is not available in the data base</exception>		
        TextBlock GetTextBlock(SpeechRecognitionLanguage language, string name);

        /// <summary>Creates a new text block.</summary>
        /// <param name="textBlock">Record the description of the text block to be created</param>		
        /// <param name="content">Specifies the binary data that represent the text block.</param>				
        /// <exception cref="Exceptions.SpeechResourceException">the spelling of the given name is invalid</exception>
        /// <exception cref="Exceptions.SpeechResourceException">the text block already exists</exception>
        void CreateTextBlock(
            TextBlock textBlock,
            byte[] content);

        /// <summary>Updates a text block.</summary>
        /// <param name="textBlock">Record the description of the text block to be updated</param>		
        /// <param name="content">Specifies the binary data that represent the text block.</param>
        /// <exception cref="Exceptions.SpeechResourceException">overwriting of the specified block resource was forbidden</exception>
        /// <exception cref="Exceptions.SpeechResourceException">the text block is not already exists</exception>
        void UpdateTextBlock(
			TextBlock textBlock,
			byte[] content);

        /// <summary>Gets the content of the text block.</summary>
        /// <param name="textBlock">Record the description of the text block</param>		
        /// <returns>Returns the binary content of the text block.</returns>
        byte[] GetTextBlockContent(TextBlock textBlock);

        /// <summary>Gets the content of the text block by its name</summary>
        /// <param name="language">the resource language of the text block.</param>
        /// <param name="name">resource name that was assigned to the text block during its creation</param>
        /// <returns>Returns the binary content of the text block.</returns>
        /// <exception cref="Exceptions.SpeechResourceException">the text block is not available in the data base</exception>
        byte[] GetTextBlockContent(
            SpeechRecognitionLanguage language, 
            string name);

        /// <summary>Removes an existing text block.</summary>
        /// <param name="textBlock">Record the description of the text block to be removed</param>		
        /// <exception cref="Exceptions.SpeechResourceException">the text block is currently in use</exception>
        void RemoveTextBlock(TextBlock textBlock);

        /// <summary>Removes an existing text block by its name</summary>
        /// <param name="language">the resource language of the text block.</param>
        /// <param name="name">resource name that was assigned to the text block during its creation</param>
        /// <exception cref="Exceptions.SpeechResourceException">the text block is currently in use</exception>
        void RemoveTextBlock(
            SpeechRecognitionLanguage language, 
			string name);

        /// <summary>Gets a list of available text blocks.</summary>
        /// <returns>An instance of a list of text blocks.</returns>		
        List<TextBlock> GetTextBlocks();
    }
}
