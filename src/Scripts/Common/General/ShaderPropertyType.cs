// The kinds of shader property, in the order the editor's ShaderUtil numbers them.
public enum ShaderPropertyType
{
	Color,
	Vector,
	Float,
	Range,
	TexEnv
}
