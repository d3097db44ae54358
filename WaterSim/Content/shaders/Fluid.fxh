// Shared parameters, vertex structures and pass-through vertex shader for the simulation passes.

float2 xViewportSize;
float2 xInvDim;
float xHalfrdx;

struct VSInput
{
    float3 Position : POSITION0;
    float4 Color : TEXCOORD0;
    float2 TexCoord : TEXCOORD1;
};

struct VSOutput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
};

// The quad is already in clip space; only the D3D9 half-pixel offset is applied.
VSOutput VS(VSInput input)
{
    VSOutput output;
    output.Position = float4(input.Position.xy + float2(-1, 1) / xViewportSize, 0, 1);
    output.TexCoord = input.TexCoord;
    return output;
}

// Bilinear interpolation of four point samples (float textures cannot be filtered on D3D9).
float4 SampleBilinear(sampler s, float2 uv)
{
    float2 t = uv / xInvDim - 0.5;
    float2 f = frac(t);
    float2 base = (t - f + 0.5) * xInvDim;
    float4 a = tex2D(s, base);
    float4 b = tex2D(s, base + float2(xInvDim.x, 0));
    float4 c = tex2D(s, base + float2(0, xInvDim.y));
    float4 d = tex2D(s, base + xInvDim);
    return lerp(lerp(a, b, f.x), lerp(c, d, f.x), f.y);
}
