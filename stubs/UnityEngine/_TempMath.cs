// Stand-in for the Unity engine (UnityEngine): temporary value types, replaced by the full maths files.
namespace UnityEngine {
public struct Vector2 { public float x,y; public Vector2(float a,float b){x=a;y=b;} public static implicit operator Vector3(Vector2 v){return new Vector3(v.x,v.y,0);} public static implicit operator Vector2(Vector3 v){return new Vector2(v.x,v.y);} }
public struct Vector3 { public float x,y,z; public Vector3(float a,float b,float c){x=a;y=b;z=c;} public static Vector3 one=>new Vector3(1,1,1); public static Vector3 Scale(Vector3 a,Vector3 b){return new Vector3(a.x*b.x,a.y*b.y,a.z*b.z);} public static Vector3 operator+(Vector3 a,Vector3 b){return new Vector3(a.x+b.x,a.y+b.y,a.z+b.z);} public static Vector3 operator-(Vector3 a,Vector3 b){return new Vector3(a.x-b.x,a.y-b.y,a.z-b.z);} }
public struct Quaternion { public static Quaternion identity=>new Quaternion(); public Vector3 eulerAngles=>default; public static Quaternion Euler(Vector3 v){return default;} public static Quaternion Inverse(Quaternion q){return q;} public static Quaternion operator*(Quaternion a,Quaternion b){return a;} public static Vector3 operator*(Quaternion a,Vector3 b){return b;} }
public struct Rect { public Rect(float a,float b,float c,float d){} }
public static class Mathf { public static int Clamp(int v,int a,int b){return v<a?a:v>b?b:v;} }
}
