-- Schema activos of the fixed-assets module: tables, sequences, the view vw_departamentos and the
-- activos.sp_* functions the library calls. Loaded after the ERP schemas it reads.

CREATE SCHEMA activos;

CREATE SEQUENCE activos.marca_id;
CREATE SEQUENCE activos.modelo_id;
CREATE SEQUENCE activos.clase_id;
CREATE SEQUENCE activos.subclase_id;
CREATE SEQUENCE activos.clase_campo_id;
CREATE SEQUENCE activos.categoria_id;
CREATE SEQUENCE activos.ubicacion_id;
CREATE SEQUENCE activos.proveedor_id;
CREATE SEQUENCE activos.tipo_activo_id;
CREATE SEQUENCE activos.toma_inventario_esado_id;
CREATE SEQUENCE activos.tipo_depreciacion_id;
CREATE SEQUENCE activos.activo_id;
CREATE SEQUENCE activos.inventario_campo_id;
CREATE SEQUENCE activos.inventario_compra_id;
CREATE SEQUENCE activos.activo_mejora_id;
CREATE SEQUENCE activos.nota_id;
CREATE SEQUENCE activos.depreciacion_estimada_id;
CREATE SEQUENCE activos.depreciacion_token_id;
CREATE SEQUENCE activos.egreso_id;
CREATE SEQUENCE activos.transferencia_id;
CREATE SEQUENCE activos.transferencia_detalle_id;
CREATE SEQUENCE activos.toma_inventario_id;
CREATE SEQUENCE activos.toma_inventario_detalle_id;

CREATE VIEW activos.vw_departamentos AS
    SELECT deptoid AS id, descripcion FROM contabilidad.departamentos;

CREATE TABLE activos.marcas (
    id integer PRIMARY KEY,
    nombre text NOT NULL
);

CREATE TABLE activos.modelos (
    id integer PRIMARY KEY,
    marca_id integer NOT NULL,
    nombre text NOT NULL
);

CREATE TABLE activos.clases (
    id integer PRIMARY KEY,
    nombre text NOT NULL,
    codigo text NOT NULL,
    cuenta_activo text NOT NULL,
    cuenta_depreciacion text NOT NULL,
    cuenta_depreciacion_acumulada text NOT NULL
);

CREATE TABLE activos.subclases (
    id integer PRIMARY KEY,
    nombre text NOT NULL,
    clase_id integer NOT NULL,
    codigo text NOT NULL
);

CREATE TABLE activos.clases_campos (
    id integer PRIMARY KEY,
    nombre text NOT NULL,
    descripcion text NOT NULL,
    clase_id integer NOT NULL,
    requerido boolean NOT NULL
);

CREATE TABLE activos.categorias (
    id integer PRIMARY KEY,
    nombre text NOT NULL,
    cuenta_activos text NOT NULL,
    cuenta_depreciacion text NOT NULL,
    cuenta_depreciacion_acum text NOT NULL
);

CREATE TABLE activos.ubicaciones (
    id integer PRIMARY KEY,
    nombre text NOT NULL,
    sucursal text NOT NULL
);

CREATE TABLE activos.proveedores (
    id text PRIMARY KEY,
    nombre text NOT NULL
);

CREATE TABLE activos.tipos (
    id integer PRIMARY KEY,
    nombre text NOT NULL
);

CREATE TABLE activos.tipos_egresos (
    id integer PRIMARY KEY,
    nombre text NOT NULL,
    cuenta_debe text NOT NULL,
    cuenta_haber text NOT NULL,
    cuenta_debe1 text NOT NULL
);

CREATE TABLE activos.toma_inventario_estados (
    id integer PRIMARY KEY,
    descripcion text NOT NULL
);

CREATE TABLE activos.configuraciones (
    key text PRIMARY KEY,
    value text NOT NULL
);

CREATE TABLE activos.tipos_depreciaciones (
    id integer PRIMARY KEY,
    nombre text NOT NULL,
    stored_procedure text NOT NULL
);

CREATE TABLE activos.inventario (
    id integer PRIMARY KEY,
    modelo_id integer NOT NULL,
    proveedor_id text NOT NULL,
    ubicacion_id integer,
    codigo text NOT NULL,
    descripcion text NOT NULL,
    serie text NOT NULL,
    fecha_ingreso timestamp NOT NULL,
    valor_adquisicion numeric NOT NULL,
    meses_depreciacion integer NOT NULL,
    valor_residual numeric NOT NULL,
    depreciable boolean NOT NULL,
    depreciacion_mes numeric NOT NULL,
    asignado_a text NOT NULL,
    responsable text NOT NULL,
    metodo_depreciacion_id integer NOT NULL,
    valor_libros numeric NOT NULL,
    depreciacion_acum_anios numeric NOT NULL,
    depreciacion_acum_meses numeric NOT NULL,
    moneda_id integer NOT NULL,
    estado text NOT NULL,
    departamento_id integer,
    fechaposteo timestamp NOT NULL DEFAULT now(),
    tasa_depreciacion numeric NOT NULL,
    clase_id integer NOT NULL,
    subclase_id integer NOT NULL,
    partida_ingreso integer NOT NULL DEFAULT 0,
    sucursal text NOT NULL,
    depreciacion_token_id integer NOT NULL,
    status_id integer NOT NULL,
    valor_mercado numeric NOT NULL
);

CREATE TABLE activos.inventario_campos (
    id integer PRIMARY KEY,
    activo_id integer NOT NULL,
    campo_id integer NOT NULL,
    valor text NOT NULL
);

CREATE TABLE activos.inventario_compras (
    id integer PRIMARY KEY,
    descripcion text NOT NULL,
    tipo text NOT NULL,
    numero_factura text NOT NULL,
    numero_cheque text NOT NULL,
    activo_id integer NOT NULL,
    numero_cuenta text NOT NULL,
    codigo_banco integer
);

CREATE TABLE activos.inventario_mejoras (
    id integer PRIMARY KEY,
    activo_id integer NOT NULL,
    mejora_id integer NOT NULL,
    tipo text NOT NULL,
    valor_libros numeric NOT NULL,
    depreciacion_acum numeric NOT NULL
);

CREATE TABLE activos.notas (
    id integer PRIMARY KEY,
    activo_id integer NOT NULL,
    nota text NOT NULL,
    fecha timestamp NOT NULL
);

CREATE TABLE activos.depreciaciones_estimadas (
    id integer PRIMARY KEY DEFAULT nextval('activos.depreciacion_estimada_id'),
    fecha timestamp NOT NULL,
    activo_id integer NOT NULL,
    valor numeric NOT NULL,
    numero integer NOT NULL,
    token_id integer
);

CREATE TABLE activos.depreciaciones_contabilidad_batch (
    id serial PRIMARY KEY,
    numero_partida integer NOT NULL
);

CREATE TABLE activos.depreciaciones_contabilidad (
    id serial PRIMARY KEY,
    batch_id integer NOT NULL,
    activo_id integer NOT NULL,
    cuenta text NOT NULL,
    sucursal text,
    departamento_id integer,
    debe numeric NOT NULL,
    haber numeric NOT NULL
);

CREATE TABLE activos.depreciacion_batch (
    id serial PRIMARY KEY,
    fecha timestamp NOT NULL,
    descripcion text NOT NULL,
    tipo text NOT NULL,
    usuario text NOT NULL,
    contabilidad_batch_id integer NOT NULL
);

CREATE TABLE activos.depreciaciones (
    id serial PRIMARY KEY,
    batch_id integer NOT NULL,
    activo_id integer NOT NULL,
    numero integer NOT NULL,
    valor numeric NOT NULL,
    depreciacion_acumulada numeric NOT NULL,
    valor_libros numeric NOT NULL,
    departamento_id integer,
    ubicacion_id integer,
    sucursal text
);

CREATE TABLE activos.depreciaciones_log (
    mes integer NOT NULL,
    anio integer NOT NULL,
    descripcion text,
    PRIMARY KEY (mes, anio)
);

CREATE TABLE activos.egresos (
    id integer PRIMARY KEY,
    codigo text NOT NULL,
    fecha timestamp NOT NULL,
    activo_id integer NOT NULL,
    tipo_egreso_id integer NOT NULL,
    beneficiario text NOT NULL,
    precio_venta numeric NOT NULL,
    valor_libros numeric NOT NULL,
    observaciones text NOT NULL,
    partida_egreso integer NOT NULL DEFAULT 0
);

CREATE TABLE activos.transferencias (
    id integer PRIMARY KEY,
    codigo text NOT NULL,
    fecha timestamp NOT NULL,
    ubicacion_id_destino integer NOT NULL,
    asignado_a text NOT NULL,
    responsable text NOT NULL,
    tipo integer NOT NULL,
    departamento_id integer NOT NULL,
    usuario text NOT NULL,
    usuario_aprobador text,
    transferencia_aprobada boolean NOT NULL DEFAULT false
);

CREATE TABLE activos.transferencias_detalles (
    id integer PRIMARY KEY,
    transferencia_id integer NOT NULL,
    activo_id integer NOT NULL,
    ubicacion_id integer NOT NULL,
    asignado_a text NOT NULL,
    responsable text NOT NULL,
    departamento_id integer NOT NULL,
    depreciacion_batch_id integer NOT NULL DEFAULT 0,
    contabilidad_batch_id integer NOT NULL DEFAULT 0
);

CREATE TABLE activos.toma_inventarios (
    id integer PRIMARY KEY,
    fecha timestamp NOT NULL,
    clase_id integer NOT NULL,
    sucursal text NOT NULL,
    departamento_id integer NOT NULL,
    ubicacion_id integer NOT NULL,
    observaciones text NOT NULL,
    estado text NOT NULL,
    responsable text NOT NULL
);

CREATE TABLE activos.toma_inventario_detalles (
    id integer PRIMARY KEY,
    toma_id integer NOT NULL,
    activo_id integer NOT NULL,
    estado_id integer,
    observaciones text NOT NULL,
    encontrado boolean NOT NULL,
    encontrado_con_handheld boolean NOT NULL DEFAULT false
);

-- A value converted from one currency to another with the rates of contabilidad.monedas.
CREATE FUNCTION activos.sp_cambio(moneda_origen integer, moneda_destino integer, valor numeric)
RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN moneda_origen = moneda_destino THEN valor
                ELSE round(valor * (SELECT tasa_cambio FROM contabilidad.monedas WHERE codigomoneda = moneda_origen)
                                 / (SELECT tasa_cambio FROM contabilidad.monedas WHERE codigomoneda = moneda_destino), 2)
           END
$$;

-- Straight-line schedule: (valor - acumulada - residual) / meses a month, for meses months from fecha.
CREATE FUNCTION activos.sp_depreciacion_lineal(valor numeric, meses integer, acumulada numeric, residual numeric, fecha date)
RETURNS TABLE (numero integer, fecha timestamp, valor numeric) LANGUAGE sql STABLE AS $$
    SELECT n, sp_depreciacion_lineal.fecha + (n - 1) * interval '1 month',
           (sp_depreciacion_lineal.valor - acumulada - residual) / meses
    FROM generate_series(1, meses) AS n
$$;

-- The same schedule stored for an asset in depreciaciones_estimadas under a new token, which it returns.
CREATE FUNCTION activos.sp_depreciacion_lineal(activo_id integer, valor numeric, meses integer, acumulada numeric, residual numeric, fecha date)
RETURNS TABLE (token integer) LANGUAGE plpgsql AS $$
DECLARE
    nuevo integer := nextval('activos.depreciacion_token_id');
BEGIN
    INSERT INTO activos.depreciaciones_estimadas (fecha, activo_id, valor, numero, token_id)
    SELECT s.fecha, sp_depreciacion_lineal.activo_id, s.valor, s.numero, nuevo
    FROM activos.sp_depreciacion_lineal(valor, meses, acumulada, residual, fecha) s;
    RETURN QUERY SELECT nuevo;
END
$$;

CREATE FUNCTION activos.sp_get_depreciacion_estimada_token(token integer)
RETURNS SETOF activos.depreciaciones_estimadas LANGUAGE sql STABLE AS $$
    SELECT * FROM activos.depreciaciones_estimadas WHERE token_id = token ORDER BY numero
$$;

CREATE FUNCTION activos.sp_get_depreciacion_estimada_activo(activo integer)
RETURNS SETOF activos.depreciaciones_estimadas LANGUAGE sql STABLE AS $$
    SELECT * FROM activos.depreciaciones_estimadas WHERE activo_id = activo ORDER BY numero
$$;
