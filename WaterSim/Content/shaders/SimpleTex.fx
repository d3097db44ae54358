// Displays a texture scaled by xFactor and tinted by xColor.

texture xTexture;
float4 xColor;
float xFactor;
float4x4 xWorldViewProj;

sampler TextureSampler = sampler_state { Texture = <xTexture>; MinFilter = Linear; MagFilter = Linear; MipFilter = None; AddressU = Clamp; AddressV = Clamp; };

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

VSOutput VS(VSInput input)
{
    VSOutput output;
    output.Position = mul(float4(input.Position, 1), xWorldViewProj);
    output.TexCoord = input.TexCoord;
    return output;
}

float4 PS(float2 uv : TEXCOORD0) : COLOR0
{
    return float4(tex2D(TextureSampler, uv).rgb * xFactor * xColor.rgb, xColor.a);
}

technique SimpleTex
{
    pass P0
    {
        VertexShader = compile vs_3_0 VS();
        PixelShader = compile ps_3_0 PS();
    }
}
