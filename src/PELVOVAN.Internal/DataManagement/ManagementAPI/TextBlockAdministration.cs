using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.ManagementAPI
{
	/// <summary>
	/// Adminstrator for <see cref="TextBlock"/>s (TTS Overrides).
	/// </summary>
	internal class TextBlockAdministration : Administration, ITextBlockAdministration
	{
		/// <summary>
		/// Initializes a new instance of <see cref="TextBlockAdministration"/>
		/// </summary>
		/// <param name="serverSite">Data site context to perform administration on</param>
		public TextBlockAdministration(PELVOVANDataSite serverSite)
			: base(serverSite)
		{ }

		/// <summary>
		/// Get a specified text block.
		/// </summary>
		/// <param name="language">
		/// The language of the text block to retrieve.
		/// </param>
		/// <param name="name">
		/// The name of the text block to retrieve.
		/// </param>
		/// <returns>
		/// TextBlock corresponding to given language and name if exists, or else null.
		/// </returns>
		public TextBlock GetTextBlock(
			SRLanguage language,
			String name)
		{
			return ServerSite.TextBlockAdapter.GetTextBlock(language, name);
		}

		/// <summary>
		/// Create a new TextBlock and its content.
		/// </summary>
		/// <param name="textBlock">TextBlock object with all the required properties set.</param>
		/// <param name="content">XML file content.</param>
		public void CreateTextBlock(TextBlock textBlock, byte[] content)
		{
			var logMessage =
				string.Format("TextBlockAdministration.CreateTextBlock({0})", textBlock);

			// The duplicate check, the language check, the metadata insert and the file push all
			// run inside this one connection scope.
			using (ServerSite.CreateConnection(logMessage))
			{
				// check if that text block already exits
				var alreadyExists = GetTextBlock(
					textBlock.Language,
					textBlock.Name);

				// A block is identified by language and name together, so the same name may exist
				// once per language.
				if (alreadyExists != null)
				{
					throw new PELVOVANTextBlockAlreadyExistsException(
						textBlock);
				}

				// The language is checked only after the duplicate lookup, so an undefined
				// language is first looked up, and then rejected here.
				if (textBlock.Language == SRLanguage.Undefined)
				{
					throw new PELVOVANInvalidPropertyValueException(
						"Invalid SR language.",
						typeof(TextBlock).GetProperty("Language"),
						textBlock);
				}

				// PrepareForInsert runs only after both checks pass, so a rejected block is never
				// prepared.
				textBlock.PrepareForInsert();

				PELVOVANContainer.CurrentLog.Info(
					string.Format(
						"Create Text Block '{0}'",
						textBlock));

				//
				// Insert metadata in db
				//
				ServerSite.TextBlockAdapter.InsertObject(textBlock, true);

				//
				// Insert correspondent content
				//
				var fileSet = new FileSet(logMessage, true);
				// The action passed with the file set validates the block that was just inserted;
				// returning true lets the push go ahead.
				fileSet.Action = () =>
				{
					ServerSite.TextBlockAdapter.ValidateObject(textBlock);
					return true;
				};
				fileSet.AddFileTransferInfo(
					new FileSet.FileTransferInfo
					{
						SourceFileContent = content,
						DestinationServerPath = textBlock.DocumentPath,
						FileDescription = ConvertToString(textBlock),
					});

				try
				{
					// The second argument is false here but true in UpdateTextBlock; this is the
					// only difference between the two pushes.
					ServerSite.PushFileSet(ref fileSet, false);
				}
				catch (PELVOVANExceptionBase)
				{
					// Exceptions from this library and validation errors pass through unchanged so
					// callers keep their specific type.
					throw;
				}
				catch (ValidationException)
				{
					throw;
				}
				catch (Exception e)
				{
					// Any other failure is logged with the file set and rethrown as an internal
					// error that keeps the original as its inner exception.
					var message = string.Format(
						"Error inserting new text block file: {0}",
						fileSet);

					PELVOVANContainer.CurrentLog.Error(
						message,
						e);

					throw new PELVOVANInternalErrorException(
						String.Format(
							"Internal Error when trying to CreateTextBlock for '{0}'",
							textBlock),
						e,
						true);
				}
			}
		}

		/// <summary>
		/// Update an existent TextBlock.
		/// </summary>
		/// <param name="textBlock">TextBlock object with all the required properties set.</param>
		/// <param name="content">
		/// If <c>null</c> then this function will update the Text Block metadata. 
		/// Otherwise, it will also update the correspondent stored content.
		/// </param>
		public void UpdateTextBlock(TextBlock textBlock, byte[] content)
		{
			var logMessage =
				string.Format("TextBlockAdministration.UpdateUnknownWord({0})",
								textBlock.Name);

			using (ServerSite.CreateConnection(logMessage))
			{
				// set modidication time to current time
				textBlock.ModificationTime = DateTime.UtcNow;

				// check if other text block already exits with same language and name

				var otherTextBlock = GetTextBlock(textBlock.Language,
					textBlock.Name);

				// Finding the block itself is allowed; only a different block with the same
				// language and name counts as a clash.
				if (otherTextBlock != null &&
					textBlock.Id != otherTextBlock.Id)
				{
					throw new PELVOVANTextBlockAlreadyExistsException(
						textBlock);
				}

				// With null content only the metadata row is written; no file is touched.
				if (content == null)
				{
					ServerSite.TextBlockAdapter.UpdateObject(textBlock);
				}
				else
				{
					//
					// Insert correspondent content
					//
					var fileSet = new FileSet(logMessage, true);
					// With content, the metadata update runs as the file set's action, so it is
					// tied to the same push as the file.
					fileSet.Action = () =>
					{
						ServerSite.TextBlockAdapter.UpdateObject(textBlock);

						return true;
					};

					fileSet.AddFileTransferInfo(
						new FileSet.FileTransferInfo
						{
							SourceFileContent = content,
							DestinationServerPath = textBlock.DocumentPath,
							FileDescription = ConvertToString(textBlock),
						});

					try
					{
						ServerSite.PushFileSet(ref fileSet, true);
					}
					catch (PELVOVANNoRowAffectedException)
					{
						// A no-row-affected result means the block id is not in the store, so it
						// is reported as not found rather than as a generic error.
						throw new PELVOVANTextBlockNotFoundException(
							textBlock);
					}
					catch (PELVOVANExceptionBase)
					{
						throw;
					}
					catch (Exception e)
					{
						var message = string.Format(
							"Error updating text block file: {0}",
							fileSet);

						PELVOVANContainer.CurrentLog.Error(
							message,
							e);

						// Unlike CreateTextBlock, this wrapper carries only the log message and
						// does not attach the caught exception.
						throw new PELVOVANInternalErrorException(
							String.Format(
								"Internal Error when trying to UpdateTextBlockContent for '{0}'",
								logMessage));
					}
				}
			}
		}

		/// <summary>
		/// Get the content of a specific TextBlock.
		/// </summary>
		/// <param name="textBlock">TextBlock specification.</param>
		/// <returns>
		/// The content xml file from the TextBlock with the specified language and name.
		/// </returns>
		public byte[] GetTextBlockContent(
			TextBlock textBlock)
		{
			// The content is read from the block's DocumentPath, so the block passed in must have
			// that path set.
			return ServerSite.PullFile(textBlock.DocumentPath);
		}

		/// <summary>
		/// Remove a Text Block and its content.
		/// </summary>
		/// <param name="textBlock"></param>
		public void RemoveTextBlock(TextBlock textBlock)
		{
			var logMessage =
				string.Format(
					"TextBlockAdministration.RemoveTextBlock({0})",
					textBlock.Name);

			using (ServerSite.CreateConnection(logMessage))
			{
				// The metadata row is removed before the content file.
				ServerSite.TextBlockAdapter.RemoveObject(textBlock);

				ServerSite.RemoveFileCollection(
					new List<string>
					{
						textBlock.DocumentPath,
					});
			}
		}

		/// <summary>
		/// Get a collection of existing TextBlocks.
		/// </summary>
		/// <returns>A collection of existing TextBlocks.</returns>
		public TextBlockCollection GetTextBlocks()
		{
			return
				new TextBlockCollection(
					ServerSite.TextBlockAdapter.GetObjects());
		}

		/// <summary>
		/// Converts TextBlock info into a description used as description
		/// in files operations.
		/// </summary>
		/// <param name="textBlock">The textblock.</param>
		/// <returns>The converted string.</returns>
		private static string ConvertToString(TextBlock textBlock)
		{
			// Gives a description such as "[de, Findings]" for file operations and log lines.
			return string.Format("[{0}, {1}]", textBlock.Language, textBlock.Name);
		}
	}
}
