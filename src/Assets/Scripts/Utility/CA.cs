using UnityEngine;

public class CA
{
  public CA(float c,float s) 
  {
    va = c; vs=s;
  }
  public void Set(float c,float s) 
  {
    va = c; vs=s;
  }
  // access and set client side value
  public float val(){ return Mathf.Max(va,0.0f); }
  public float valraw(){ return va; }
  public float syncval(){ return vs; }

  private float va; // client value
  private float vs; // synced value from server
}
