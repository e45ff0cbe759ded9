/*
 * Reads a tagged text file into a list of HelpTopic objects. Each line starting with <HEADER>
 * begins a topic, a <KEY> line sets its key and an <END> line closes it, while every other line
 * joins the topic body. The pendingHeader field hands a header line met inside one topic to the
 * next NextHeader call, so reads are stateful across topics.
 */
namespace Modulus
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Reflection;

	internal class HelpReader
	{
		private const string	headerTag	= "<HEADER>";
		private const string	keyTag  	= "<KEY>";
		private const string	endTag   	= "<END>";

		private string pendingHeader;

		public void ReadFile(ArrayList topics, string filename)
		{
			HelpTopic topic;
			// The file is looked for in the folder of the assembly that called ReadFile.
			Uri uri = new Uri(Assembly.GetCallingAssembly().GetName().CodeBase);
			string path = System.IO.Path.GetDirectoryName(uri.LocalPath);
			string file = System.IO.Path.Combine(path, filename);
			if(File.Exists(file))
			{
				using (StreamReader reader = new StreamReader(file))
				{
					while((topic = NextHelpTopic(reader)) != null)
					{
						topics.Add(topic);
					}
				}
			}
			else
			{
				// A missing file gives a single placeholder topic whose body names the full path
				// tried.
				topic = new HelpTopic();
				topic.Header = "Missing Help File";
				topic.Body = "Could not open help file: " + file;
				topics.Add(topic);
			}
		}

		private HelpTopic NextHelpTopic(StreamReader reader)
		{
			HelpTopic help;
			string title = NextHeader(reader);
			if(null != title)
			{
				help = new HelpTopic();
				help.Header = title;
				ParseTopic(reader, help);
				return help;
			}
			return null;
		}

		private void ParseTopic(StreamReader reader, HelpTopic topic)
		{
			String line;

			while((line = reader.ReadLine()) != null)
			{
				if(line.StartsWith(keyTag))
				{
					topic.Key = line.Remove(0, keyTag.Length);
				}
				else if(line.StartsWith(headerTag))
				{
					// found another help topic
					pendingHeader = line;
					// This header line is saved so that NextHeader starts the next topic with it
					// instead of reading past it.
					return;
				}
				else if(line.StartsWith(endTag))
				{
					// found end of file
					return;
				}
				else
				{
					// Lines are joined with a space unless the body already ends in a space or
					// newline, and the first line goes in as it is because Body starts out null.
					if(topic.Body != null && topic.Body.EndsWith(" ")==false && topic.Body.EndsWith("\n")==false)
					{
						topic.Body += " ";
					}
					topic.Body += line;
					// Short lines end a paragraph: "Press Start." (12 characters) gets CRLF, so
					// the next line follows it without a space.
					if(line.Length < 40)
					{
						topic.Body += "\r\n";
					}
				}
			}
		}
		private string NextHeader(StreamReader reader)
		{
			String line = null;
			if(pendingHeader != null)
			{
				line = pendingHeader.Remove(0, headerTag.Length).Trim();
				pendingHeader = null;
				return line;
			}
			// advance the reader to the next <HEADER>
			while((line = reader.ReadLine()) != null)
			{
				if(line.StartsWith(headerTag))
				{
					line = line.Remove(0, headerTag.Length);
					line = line.Trim();
					break;
				}
			}
			return line;
		}
	}
}
