// Stand-in for the Facebook SDK's FacebookDelegate: the callback that receives an FB call's result.
public delegate void FacebookDelegate(FBResult result);
