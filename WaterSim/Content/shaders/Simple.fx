// Vertex-coloured geometry (debug lines).

float4x4 xWorldViewProj;

struct VSInput
{
    float3 Position : POSITION0;
    float4 Color : TEXCOORD0;
    float2 TexCoord : TEXCOORD1;
};

struct VSOutput
{
    float4 Position : POSITION0;
    float4 Color : TEXCOORD0;
};

VSOutput VS(VSInput input)
{
    VSOutput output;
    output.Position = mul(float4(input.Position, 1), xWorldViewProj);
    output.Color = input.Color;
    return output;
}

float4 PS(float4 color : TEXCOORD0) : COLOR0
{
    return color;
}

technique Simple
{
    pass P0
    {
        VertexShader = compile vs_3_0 VS();
        PixelShader = compile ps_3_0 PS();
    }
}
