/*
 * Reads the process command line once, when the object is built, and splits it into named options
 * that carry values and bare flags that don't. Parse walks every argument after the program path
 * one character at a time as a small state machine and lowercases option names. The lookup methods
 * lowercase their key as well, so matching ignores case. When no arguments are given, both
 * collections stay null and every accessor returns its empty or default answer.
 */
using System;
using System.Collections.Generic;

namespace Cynotor
{
	// class to parse commandline that is used to start a dotnet application.
	public class ParseCommandLine
	{
		/// <summary>program commandline parameters</summary>
		private Dictionary<string, string> _params = null;
        private List<string> _arguments = null;
        private string[] _args = null;

		/// <summary>
		/// parse commandline options
		/// - or / start to signal option for task
		/// : separated from value parameter of option
		/// example -txtPath:foobar.txt or /txtpath:foo.txt!
		/// </summary>
		public ParseCommandLine()
		{
			_args = Environment.GetCommandLineArgs();
			// Index 0 is the program path, so a length of 1 means there is nothing to parse.
			if(_args.Length == 1) return;
			Parse();
		}

		public int NrOfParameters
		{
			get { 
				if(_params == null) return 0;
				return _params.Count; }
		}

		public string GetParam(string sOption)
		{
			if (_params == null) return null;
			string s;
			if(_params.TryGetValue(sOption.ToLower(), out s)) { 
				return s;
			} else {
				return null;
			}
		}
		public int GetParam(string sOption, int iDefault)
		{
			if (_params == null) return iDefault;
			string s;
			if(_params.TryGetValue(sOption.ToLower(), out s))
			{
				try
				{
					// Text that is not a number or is out of Int32 range makes Convert.ToInt32
					// throw, and that is turned into iDefault.
					return Convert.ToInt32(s);
				}
				catch
				{
					return iDefault;
				}
			}else
				return iDefault;
		}

		public string GetParam(string sOption, string sDefault)
		{
			if(_params == null ) return sDefault;
			string s;
			if (_params.TryGetValue(sOption.ToLower(), out s)) { 
				return s;
			} else
				return sDefault;
		}

		public bool Exists(String sOption)
		{
			if (_params == null) return false;
			return _params.ContainsKey(sOption.ToLower());
		}

		/// <summary>
		/// Only names that ended without a value, like /v, are listed here, so an option with a
		/// value is found through Exists instead.
		/// </summary>
		public bool HasArgument(string sArgument)
		{
			if ((_arguments == null)) return false;
			return _arguments.Contains(sArgument.ToLower());
		}


		private void Parse()
		{
			_params = new Dictionary<string, string>();
			_arguments = new List<string>();

			// These flags persist across arguments: bOptFlag means a - or / has opened a name,
			// bOpt that the name has at least one character, and bOptArg that a colon has switched
			// to collecting the value.
			bool bOptFlag = false;
			bool bOpt = false;
			bool bOptArg = false;
			string sOptName = String.Empty;

			for (int i = 1; i < _args.Length; i++)
			{
				String scmd = _args[i];
				string sOptValue = String.Empty;

				foreach(char ch in scmd)
				{
					switch(ch)
					{
						case '-':
						case '/':
							if(bOptArg) 
								sOptValue += ch;
							else
							{
								// A second dash while a name is open keeps that name, so -my-opt
								// reads as myopt.
								if (!bOptFlag) sOptName = String.Empty;
								bOptFlag = true;
								bOpt = false;
								bOptArg = false;
							}
							break;
						case ':':
							if(bOpt)
							{
								if(!bOptArg)
									bOptArg = true;
								else
									sOptValue += ch;
							}
							break;
						default:
							if(bOptFlag && !bOptArg)
							{
								sOptName += ch.ToString().ToLower()[0];
								bOpt = true;
							}
							if(bOptArg)
								sOptValue += ch;
							break;
					}
				}
				// Example: -txtPath:Foo.txt stores txtpath=Foo.txt; the value keeps its case and
				// any later colons or slashes. An empty value, as in -a:, leaves bOptArg set, so
				// the next argument becomes the value.
				if(bOptArg && sOptValue.Length > 0)
				{
					_params[sOptName] = sOptValue;
					bOptArg = false;
					bOptFlag = false;
					bOpt = false;
					bOptArg = false;
					sOptName = String.Empty;
				} else {
					if (bOpt) {
						_arguments.Add(sOptName);
						bOptFlag = false;
					}
				}
			}
		}
	}
}
