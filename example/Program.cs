// The start: builds the editor's scene and runs its first frame, then takes one command a line
// from standard input; at the end of input the editor quits through Application.Quit.
using System;
using UnityEngine;

Scene scene = new Scene ();
bool running = Engine.Frame ();
string line;
while (running && (line = Console.ReadLine ()) != null) {
	try {
		running = scene.Run (line, Console.Out);
	} catch (Exception e) {
		Console.WriteLine ("error: " + e.Message);
	}
}
if (running) {
	scene.Run ("quit", Console.Out);
}
