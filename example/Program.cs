// The host's part, for a try of the AutoComplete back end: starts the stand-in ServerApplication,
// loads the user, builds the configured indexes, then answers one search a line from standard
// input, "<index id> Field=value Field=value ...", until its end.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Configuration;
using Welririx.Core.Data;
using Welririx.Core.IndexSearch;

if( args.Length != 2 )
{
    Console.Error.WriteLine( "usage: Welririx.Example <config file> <user name>" );
    return 2;
}

ServerApplication.Initialize( "Welririx" );
CDBProvider provider;
ServerApplication.GetProvider( "Welririx", out provider ).Assert();
IAccessUser user;
ServerApplication.NewUserComponent( provider, out user ).Assert();
user.UserName = args[1];
var loaded = user.Load();
if( loaded.Severity != ResultSeverity.Success )
{
    Console.Error.WriteLine( loaded.Message );
    return 1;
}

// The indexes live outside the checkout, one subfolder each under the configured IndexFolder.
var manager = new Welririx8ConfigManager( Path.Combine( Path.GetTempPath(), "welririx-example" ), new AutoCompleteConfig( args[0] ), user );
var service = new SearchService( manager, manager.GetEnabledIndexNodes(), manager.GetBehavior() );

string line;
while( ( line = Console.ReadLine() ) != null )
{
    var words = line.Trim().Split( ' ', 2 );
    if( words[0].Length == 0 )
    {
        continue;
    }
    var criteria = new SearchCriteria { Moniker = words[0] };
    // A value runs up to the next " Field=", so it may hold spaces.
    foreach( Match pair in Regex.Matches( words.Length > 1 ? words[1] : "", @"(\S+?)=(.*?)(?=\s+\S+?=|$)" ) )
    {
        criteria.InputValues[pair.Groups[1].Value] = pair.Groups[2].Value;
    }
    var results = service.Search( criteria );
    foreach( var document in results.Documents )
    {
        Console.WriteLine( string.Join( " ", document.Entries.Select( x => x.Key + "=" + x.Value.Trim() ) ) + " IsFuzzyResult=" + document.IsFuzzyResult );
    }
    Console.WriteLine( "TotalMatches=" + results.TotalMatches + " IsCompleteList=" + results.IsCompleteList );
}
return 0;
