// Stand-in for the Facebook SDK's InitDelegate: called when FB.Init is done.
public delegate void InitDelegate();
